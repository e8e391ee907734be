/*
 * Drives the game scene through its public hooks and checks the results frame by frame. Each test
 * uses a fresh Scene, moves objects or sets inputs, advances time with Step or Scene.Run, then
 * asserts on AI state, driver inputs, hit points, broken parts or particle copies. EnterSensor
 * joins a trigger message with two frames, so the AI has reacted before the assertions read its
 * state. Tests that check more than one case replace _scene partway through.
 */
using System.Linq;
using UnityEngine;
using Xunit;

// The engine stand-in is static: one scene at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class GameTests
{
	/// <summary>
	/// xUnit builds a new GameTests instance for each test, so each test starts from its own scene.
	/// </summary>
	Scene _scene = new Scene();

	/// <summary>
	/// Advances the engine by one frame of Scene.FrameTime.
	/// </summary>
	static void Step()
	{
		Engine.Step(Scene.FrameTime);
	}

	/// <summary>
	/// Sends the trigger event straight to the sensor and then runs two frames, so callers can
	/// assert on the AI's reaction right away.
	/// </summary>
	void EnterSensor(Collider collider)
	{
		_scene.Sensor.gameObject.SendMessage("OnTriggerEnter", collider);
		Step();
		Step();
	}

	[Fact]
	public void CarEnteringTheSensorOnADetectedLayerBecomesTheTarget()
	{
		Step();
		// The bumper is on the Citizen layer but is parented under the player. The expected states
		// show that it leaves the tour running, while the player's own collider switches the AI to
		// PlayerSmash.
		var bumper = new GameObject("Bumper") { layer = LayerMask.NameToLayer("Citizen") };
		bumper.transform.parent = _scene.Player.transform;
		EnterSensor(bumper.AddComponent<SphereCollider>());
		Assert.Equal("WaypointTour", _scene.AiState);

		EnterSensor(_scene.Player.GetComponent<SphereCollider>());
		Assert.Equal("PlayerSmash", _scene.AiState);
	}

	[Fact]
	public void FarObjectsAreHiddenAndShownAgainCloser()
	{
		var added = new GameObject("Added");
		_scene.Optimizer.AddGameObjectForOptimization(added);
		_scene.Run(0.1f);
		// The expected flags show hysteresis: at 110 an object stays hidden after it was hidden at
		// 120, and it is shown again only at 100. Each step waits one SlowUpdateTime so the
		// optimizer gets a pass.
		foreach (var (distance, shown) in new[] { (110f, true), (120f, false), (110f, false), (100f, true) })
		{
			_scene.FarObject.transform.position = added.transform.position = new Vector3(0, 0, distance);
			_scene.Run(Constants.SlowUpdateTime);
			Assert.Equal(shown, _scene.FarObject.activeSelf);
			Assert.Equal(shown, added.activeSelf);
		}
	}

	[Fact]
	public void AiToursTheWaypointsAndBrakesBeforeASharpCorner()
	{
		var waypoints = _scene.Ai.Waypoints;
		var agent = _scene.Ai.NavMeshAgent;
		_scene.Enemy.transform.position = new Vector3(20, 0, 12);
		Step();
		Assert.Equal(waypoints[1].position, agent.destination);
		Assert.Equal(1, _scene.Ai.CarDriver.ThrottleInput);

		_scene.Enemy.rigidbody.velocity = new Vector3(0, 0, 25);
		// At 25 forward, the path runs 40 units straight and then turns 90 degrees toward
		// (70,0,52). The AI is expected to brake at 0.5 with no throttle before that corner.
		agent.path = new NavMeshPath { corners = new[] { new Vector3(20, 0, 12), new Vector3(20, 0, 52), new Vector3(70, 0, 52) } };
		Step();
		Assert.Equal(0.5f, _scene.Ai.CarDriver.BrakesInput, 2);
		Assert.Equal(0, _scene.Ai.CarDriver.ThrottleInput);

		// Moving the car to z 17 advances it to waypoint 2. Moving it back to z 3 wraps the tour
		// to waypoint 0.
		_scene.Enemy.transform.position = new Vector3(20, 0, 17);
		Step();
		Assert.Equal(waypoints[2].position, agent.destination);
		_scene.Enemy.transform.position = new Vector3(20, 0, 3);
		Step();
		Assert.Equal(waypoints[0].position, agent.destination);
	}

	[Fact]
	public void AiBrakesForWhatIsAheadAndSteersAwayFromItsFrontSides()
	{
		CarDriver driver = _scene.Ai.CarDriver;
		Step();
		_scene.Enemy.rigidbody.velocity = new Vector3(0, 0, 2);
		// At speed 2, an obstacle 2.5 units ahead must produce more than half brake. Retagging it
		// as Terrain must restore full throttle, so terrain is not treated as an obstacle.
		_scene.Obstacle.transform.position = new Vector3(0, 0, 2.5f);
		Step();
		Assert.True(driver.BrakesInput > 0.5f);
		Assert.Equal(0, driver.ThrottleInput);

		_scene.Obstacle.tag = "Terrain";
		Step();
		Assert.Equal(0, driver.BrakesInput);
		Assert.Equal(1, driver.ThrottleInput);

		_scene.Obstacle.tag = "Untagged";
		_scene.Obstacle.GetComponent<SphereCollider>().radius = 0.5f;
		// The smaller obstacle sits at x -0.96, z 1.28, which is 1.6 units out on the front left.
		// The expected result is positive steering, away from it.
		_scene.Obstacle.transform.position = new Vector3(-0.96f, 0, 1.28f);
		Step();
		Assert.True(driver.SteerInput > 0);
	}

	[Fact]
	public void AiChasesItsTargetAndDropsItOnceDead()
	{
		Step();
		_scene.Player.transform.position = new Vector3(0, 0, -5);
		EnterSensor(_scene.Player.GetComponent<SphereCollider>());
		Assert.Equal("PlayerSmash", _scene.AiState);
		Assert.Equal(_scene.Player.transform.position, _scene.Ai.NavMeshAgent.destination);
		// Holding the AI still for 2.5 s while the player sits 5 units behind is expected to set
		// TargetIsClose to 3. Killing the player then returns the AI to its tour within two
		// frames.
		_scene.Run(2.5f, aiCanMove: false);
		Assert.Equal(3, _scene.Ai.GetComponent<Animator>().GetInteger("TargetIsClose"));

		_scene.Player.ApplyDamage(100, false);
		Step();
		Step();
		Assert.Equal("WaypointTour", _scene.AiState);
	}

	[Fact]
	public void AiPicksOnlyTargetsItMayChase()
	{
		// Under supervision, a Priority 5 rival 60 units away must not pull the AI off the player.
		_scene.Ai.IsSupervision = true;
		_scene.Car("Rival", new Vector3(0, 0, 60), Color.white, 1000).gameObject.AddComponent<AiTarget>().Priority = 5;
		Step();
		Step();
		Assert.Equal("PlayerSmash", _scene.AiState);
		Assert.Equal(_scene.Player.transform.position, _scene.Ai.NavMeshAgent.destination);

		_scene = new Scene();
		Step();
		// At 85 damage the enemy ignores the player entering its sensor. A non-aggressive AI has
		// its sensor deactivated after one frame.
		_scene.Enemy.ApplyDamage(85, false);
		_scene.Sensor.gameObject.SendMessage("OnTriggerEnter", _scene.Player.GetComponent<SphereCollider>());
		Assert.False(_scene.Ai.GetComponent<Animator>().GetBool("PlayerIsNear"));

		_scene = new Scene();
		_scene.Ai.IsAggressive = false;
		Step();
		Assert.False(_scene.Sensor.gameObject.activeSelf);
	}

	[Fact]
	public void StuckAiBacksOutAndDrivesOn()
	{
		CarDriver driver = _scene.Ai.CarDriver;
		// After 2.5 s without moving the AI is still touring, and one more second puts it into
		// Stack. It first reverses with full brake and steer -1, then drives forward with steer 1,
		// and it resumes the tour once it can move again.
		_scene.Run(2.5f, aiCanMove: false);
		Assert.Equal("WaypointTour", _scene.AiState);
		_scene.Run(1, aiCanMove: false);
		Assert.Equal("Stack", _scene.AiState);
		Assert.Equal((0f, 1f, -1f), (driver.ThrottleInput, driver.BrakesInput, driver.SteerInput));
		_scene.Run(1, aiCanMove: false);
		Assert.Equal((1f, 0f, 1f), (driver.ThrottleInput, driver.BrakesInput, driver.SteerInput));
		_scene.Run(0.5f);
		Assert.Equal("WaypointTour", _scene.AiState);
	}

	[Fact]
	public void HitsCostHpByNormalSpeedAndMassWithEffects()
	{
		_scene.Player.gameObject.AddComponent<QualityHolder>().Quality = QualityHolder.QualityLevel.Low;
		_scene.Player.rigidbody.mass = 1000;
		Step();
		// A 20 speed hit along normal (0,0,1) with mass 1000 leaves 86.8 of 100 HP, so 13.2 is
		// lost. Low quality on the player means no crash particles are spawned.
		Scene.Hit(_scene.Player, _scene.Enemy.gameObject, new Vector3(0, 0, -20), new Vector3(0, 0, 1));
		Assert.Equal(86.8f, _scene.Player.CurrentHp, 3);
		Assert.Empty(Object.FindObjectsOfType<CrashParticleController>());

		Scene.Hit(_scene.Enemy, _scene.Player.gameObject, new Vector3(0, 0, 20), new Vector3(0, 0, -1));
		// The label shows 87 while CurrentHp is 86.8, so the display rounds.
		Assert.Equal("87/100", _scene.Enemy.GetComponentInChildren<TextMesh>().text);
		Assert.Equal(Color.red, Object.FindObjectOfType<CrashParticleController>().PaintParticle[0].startColor);
		Step();
		Assert.NotEqual(Vector3.zero, _scene.CameraController.transform.position);

		var road = new GameObject("Road") { tag = "Road" };
		// The Road-tagged hit and the hit through a WheelCollider are expected to leave the
		// enemy's HP at 86.8.
		Scene.Hit(_scene.Enemy, road, new Vector3(0, 0, 20), new Vector3(0, 0, -1));
		Scene.Hit(_scene.Enemy, _scene.Player.gameObject, new Vector3(0, 0, 20), new Vector3(0, 0, -1), _scene.Enemy.GetComponentInChildren<WheelCollider>());
		Assert.Equal(86.8f, _scene.Enemy.CurrentHp, 3);
	}

	[Fact]
	public void BrokenCarLosesWheelsGlassEngineAndAiOnce()
	{
		Step();
		_scene.Enemy.ApplyDamage(100, false);
		// The extra 10 damage after death must not break the car again, which is why EnemiesDied
		// stays 1. Each of the four detached wheels gets break force 10, the car body as its
		// connected body, and mass 20.
		_scene.Enemy.ApplyDamage(10, false);
		FixedJoint[] joints = _scene.Enemy.GetComponentsInChildren<FixedJoint>();
		Assert.Equal(4, joints.Length);
		Assert.All(joints, j => Assert.Equal((10f, _scene.Enemy.rigidbody, 20f), (j.breakForce, j.connectedBody, j.rigidbody.mass)));
		Assert.Empty(_scene.Enemy.GetComponentsInChildren<WheelCollider>());
		Assert.False(_scene.Enemy.GetComponent<CarVisuals>().Glass.activeSelf);
		Assert.True(_scene.Enemy.GetComponent<CarVisuals>().BrokenGlass.activeSelf);
		Assert.Equal(0, _scene.Enemy.GetComponent<EngineController>().EngineHealth);
		Assert.False(_scene.Ai.gameObject.activeSelf);
		Assert.Equal(1, _scene.GameController.EnemiesDied);

		_scene = new Scene();
		// Breaking must still finish when CarVisuals is missing.
		Object.DestroyImmediate(_scene.Enemy.GetComponent<CarVisuals>());
		Step();
		_scene.Enemy.ApplyDamage(100, false);
		Assert.Equal(0, _scene.Enemy.GetComponent<EngineController>().EngineHealth);
		Assert.Equal(1, _scene.GameController.EnemiesDied);
	}

	[Fact]
	public void HealRaisesHpUpToMaxHpAndTheEngineFollows()
	{
		_scene.Enemy.MaxHp = 200;
		Step();
		// With MaxHp 200, the car goes to 100 HP after the damage and to 150 after the first heal,
		// which gives engine health 150/200 = 0.75. Healing 100 more caps HP at 200 and engine
		// health at 1.
		_scene.Enemy.ApplyDamage(100, false);
		_scene.Enemy.Heal(50);
		Assert.Equal(0.75f, _scene.Enemy.GetComponent<EngineController>().EngineHealth);
		_scene.Enemy.Heal(100);
		Assert.Equal(200, _scene.Enemy.CurrentHp);
		Assert.Equal(1, _scene.Enemy.GetComponent<EngineController>().EngineHealth);
	}

	[Fact]
	public void KeyQBreaksThePlayersCarOnly()
	{
		Step();
		Input.PressKey(KeyCode.Q);
		Step();
		Assert.Equal(4, _scene.Player.GetComponentsInChildren<FixedJoint>().Length);
		Assert.Equal(0, _scene.Player.GetComponent<EngineController>().EngineHealth);
		Assert.Empty(_scene.Enemy.GetComponentsInChildren<FixedJoint>());
		// Damage to an already broken player car must not spawn another particle burst.
		int bursts = Object.FindObjectsOfType<CrashParticleController>().Length;
		_scene.Player.ApplyDamage(100, false);
		Assert.Equal(bursts, Object.FindObjectsOfType<CrashParticleController>().Length);

		_scene = new Scene();
		// Q must still break the car when it has no EngineController.
		Object.DestroyImmediate(_scene.Player.GetComponent<EngineController>());
		Step();
		Input.PressKey(KeyCode.Q);
		Step();
		Assert.Equal(4, _scene.Player.GetComponentsInChildren<FixedJoint>().Length);
	}

	[Fact]
	public void CrashParticlesPlayAScaledCopyAndRemoveIt()
	{
		Step();
		Scene.Hit(_scene.Enemy, _scene.Player.gameObject, new Vector3(0, 0, 20), new Vector3(0, 0, -1));
		var copy = Object.FindObjectOfType<CrashParticleController>();
		Assert.True(copy.PaintParticle[0].isPlaying);
		// The copy uses 500 particles while the template keeps 1000, so the copy is scaled rather
		// than the template changed.
		Assert.Equal((500, 500, 0.5f), (copy.GlassParticle[0].maxParticles, copy.PaintParticle[0].maxParticles, copy.PaintParticle[0].startSize));
		Assert.Equal(1000, _scene.CrashParticles.GlassParticle[0].maxParticles);
		_scene.Run(3);
		// The test uses == rather than Assert.Null so that the engine's object equality decides
		// whether the copy is gone after 3 s.
		Assert.True(copy == null);
	}

	[Fact]
	public void DriverTurnsInputsIntoWheelTorques()
	{
		var driver = _scene.Player.GetComponent<CarDriver>();
		var wheels = _scene.Player.GetComponentsInChildren<WheelCollider>();
		driver.ThrottleInput = 1;
		driver.SteerInput = 0.5f;
		Step();
		Assert.All(wheels, w => Assert.True(w.motorTorque > 0));
		// Half steer turns exactly two of the wheels.
		Assert.Equal(2, wheels.Count(w => w.steerAngle > 0));

		_scene.Player.GetComponent<EngineController>().EngineHealth = 0;
		Step();
		Assert.All(wheels, w => Assert.Equal(0, w.motorTorque));

		_scene.Player.GetComponent<EngineController>().EngineHealth = 1;
		driver.ThrottleInput = 0;
		driver.BrakesInput = 1;
		Step();
		// Braking while standing still gives negative motor torque and no brake torque. Once the
		// car moves forward at 5, braking applies brake torque with zero motor torque.
		Assert.All(wheels, w => Assert.Equal((0f, true), (w.brakeTorque, w.motorTorque < 0)));
		_scene.Player.rigidbody.velocity = _scene.Player.transform.forward * 5;
		Step();
		Assert.All(wheels, w => Assert.Equal((true, 0f), (w.brakeTorque > 0, w.motorTorque)));
	}
}
