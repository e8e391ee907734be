// The scene of the start and of the tests: built from the game's scripts as the engine would load
// it, with the engine's physics part (moving the cars, delivering contacts) done by hand.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

public class Scene
{
	public const float FrameTime = 0.02f;

	public GameController GameController;
	public CameraController CameraController;
	public CameraDistanceOptimizer Optimizer;
	public GameObject FarObject;
	public GameObject Obstacle;
	public CrashParticleController CrashParticles;
	public CrashParticleController ScratchParticles;
	public CarHealth Player;
	public CarHealth Enemy;
	public CarAi Ai;
	public AIPlayerSensor Sensor;

	public Scene()
	{
		Engine.Reset();
		var game = new GameObject("Game");
		game.AddComponent<QwestController>();
		GameController = game.AddComponent<GameController>();

		var camera = new GameObject("Main camera");
		camera.AddComponent<Camera>();
		CameraController = camera.AddComponent<CameraController>();
		FarObject = Part("Far tree", null, new Vector3(0, 0, 200));
		Optimizer = camera.AddComponent<CameraDistanceOptimizer>();
		Optimizer.OptimizationSet = new[] { FarObject };

		Obstacle = Part("Obstacle", null, new Vector3(30, 0, 30));
		Obstacle.layer = LayerMask.NameToLayer("Obstacle");
		Obstacle.AddComponent<SphereCollider>().radius = 1;
		CrashParticles = Particles("Crash particles");
		ScratchParticles = Particles("Scratch particles");

		Player = Car("Player", new Vector3(0, 0, -30), new Color(0, 0, 1), 2000);
		Player.gameObject.AddComponent<AiTarget>();
		Enemy = Car("Enemy", Vector3.zero, Color.red, 1000);

		var ai = Part("Ai", Enemy.transform, Vector3.zero);
		Ai = ai.AddComponent<CarAi>();
		ai.AddComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController(Path.Combine(AppContext.BaseDirectory, "AiBehaviorGeneral.controller"));
		Ai.CarDriver = Enemy.GetComponent<CarDriver>();
		Ai.NavMeshAgent = Part("Navigator", ai.transform, Vector3.zero).AddComponent<NavMeshAgent>();
		Ai.IsSupervision = false;
		Ai.RaycastLayers = LayerMask.GetMask("Obstacle", "ActiveCar");
		Ai.Waypoints = new[] { new Vector3(0, 0, 20), new Vector3(20, 0, 20), new Vector3(20, 0, 0) }.Select(p => Part("Waypoint", null, p).transform).ToList();
		var sensor = Part("Sensor", ai.transform, Vector3.zero);
		sensor.AddComponent<SphereCollider>().radius = 15;
		Sensor = sensor.AddComponent<AIPlayerSensor>();
		Sensor.CarAi = Ai;
		Sensor.DetectLayers = LayerMask.GetMask("ActiveCar");
	}

	public string AiState
	{
		get
		{
			int hash = Ai.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).nameHash;
			return new[] { "WaypointTour", "PlayerSmash", "Stack" }.First(s => hash == Animator.StringToHash("AiBehaviorGeneral." + s));
		}
	}

	// Steps frames, moving the cars as their wheels drive them; a held AI car stands still, as if
	// pinned against a wall.
	public void Run(float seconds, bool aiCanMove = true)
	{
		for (int i = 0; i < Mathf.RoundToInt(seconds / FrameTime); i++)
		{
			Engine.Step(FrameTime);
			Drive(Player.GetComponent<CarDriver>());
			if (aiCanMove)
			{
				Drive(Ai.CarDriver);
			}
			else
			{
				Enemy.rigidbody.velocity = Vector3.zero;
			}
		}
	}

	// A contact as physics would deliver it to car, from other at relativeVelocity.
	public static void Hit(CarHealth car, GameObject other, Vector3 relativeVelocity, Vector3 normal, Collider thisCollider = null)
	{
		var contact = new ContactPoint { thisCollider = thisCollider ?? car.GetComponent<SphereCollider>(), normal = normal, point = car.transform.position };
		car.gameObject.SendMessage("OnCollisionEnter", new Collision { gameObject = other, relativeVelocity = relativeVelocity, contacts = new[] { contact } });
	}

	// What physics would make of the wheels: speed along the heading changes with motor and brake
	// torque over the mass, and the steered wheels turn the car.
	static void Drive(CarDriver car)
	{
		float torque = 0, brake = 0, steer = 0;
		foreach (WheelCollider wheel in car.GetComponentsInChildren<WheelCollider>())
		{
			torque += wheel.motorTorque;
			brake += wheel.brakeTorque;
			steer = Mathf.Abs(wheel.steerAngle) > Mathf.Abs(steer) ? wheel.steerAngle : steer;
		}
		Rigidbody body = car.rigidbody;
		Transform t = car.transform;
		float speed = Vector3.Dot(body.velocity, t.forward) + torque / body.mass * FrameTime;
		float braking = brake / body.mass * FrameTime;
		speed = speed > braking ? speed - braking : speed < -braking ? speed + braking : 0;
		t.rotation = Quaternion.AngleAxis(steer * speed / 2.5f * FrameTime, Vector3.up) * t.rotation;
		body.velocity = t.forward * speed;
		t.position = t.position + body.velocity * FrameTime;
	}

	public CarHealth Car(string name, Vector3 position, Color color, float mass)
	{
		var car = Part(name, null, position);
		car.layer = LayerMask.NameToLayer("ActiveCar");
		car.AddComponent<Rigidbody>().mass = mass;
		car.AddComponent<SphereCollider>().radius = 2;
		car.AddComponent<CarDriver>();
		car.AddComponent<EngineController>();
		var visuals = car.AddComponent<CarVisuals>();
		visuals.BodyColor = color;
		visuals.Glass = Part("Glass", car.transform, Vector3.zero);
		visuals.BrokenGlass = Part("Broken glass", car.transform, Vector3.zero);
		visuals.BrokenGlass.SetActive(false);
		var label = Part("HP label", car.transform, Vector3.up * 2);
		label.AddComponent<TextMesh>();
		label.AddComponent<InfoLabel>();
		foreach (float side in new[] { -1f, 1f })
		{
			foreach (float end in new[] { -1.5f, 1.5f })
			{
				var wheel = Part("Wheel", car.transform, new Vector3(side, 0, end));
				wheel.AddComponent<WheelCollider>().mass = 20;
				Part("Wheel mesh", wheel.transform, Vector3.zero).AddComponent<MeshFilter>();
			}
		}
		var health = car.AddComponent<CarHealth>();
		health.CameraController = CameraController;
		health.CrashParticles = CrashParticles;
		health.ScratchParticles = ScratchParticles;
		health.CollisionAudioClips = new[] { new AudioClip { name = "crash" } };
		health.CarPhysicMaterial = new PhysicMaterial();
		return health;
	}

	static CrashParticleController Particles(string name)
	{
		var particles = Part(name, null, Vector3.zero);
		var controller = particles.AddComponent<CrashParticleController>();
		controller.GlassParticle = new[] { Part("Glass", particles.transform, Vector3.zero).AddComponent<ParticleSystem>() };
		controller.PaintParticle = new[] { Part("Paint", particles.transform, Vector3.zero).AddComponent<ParticleSystem>() };
		particles.SetActive(false);
		return controller;
	}

	static GameObject Part(string name, Transform parent, Vector3 position)
	{
		var part = new GameObject(name);
		part.transform.parent = parent;
		part.transform.localPosition = position;
		return part;
	}
}
