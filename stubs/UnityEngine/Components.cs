// Stand-in for the Unity engine: the built-in components the scripts use. Nothing is simulated
// or rendered: physics values are held for the host, sounds are written to the console.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public class Rigidbody : Component
	{
		public Vector3 velocity;
		public float mass = 1;
	}

	public class Collider : Component { }

	public class SphereCollider : Collider
	{
		public float radius = 0.5f;
	}

	public class WheelCollider : Collider
	{
		public float mass = 1;
		public float motorTorque;
		public float brakeTorque;
		public float steerAngle;
	}

	public class MeshCollider : Collider
	{
		public bool convex;
		public PhysicMaterial material;
	}

	public class PhysicMaterial : Object { }

	public class MeshFilter : Component { }

	public class FixedJoint : Component
	{
		public float breakForce = float.PositiveInfinity;
		public Rigidbody connectedBody;
	}

	public struct RaycastHit
	{
		public Collider collider;
		public float distance;
	}

	public class Collision
	{
		public GameObject gameObject;
		public ContactPoint[] contacts;
		public Vector3 relativeVelocity;
	}

	public struct ContactPoint
	{
		public Collider thisCollider;
		public Vector3 normal;
		public Vector3 point;
	}

	public static class Physics
	{
		// The nearest active sphere on a layer of the mask that the ray enters within maxDistance;
		// spheres holding the origin are not hit.
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			hitInfo = new RaycastHit();
			Vector3 dir = direction.normalized;
			foreach (SphereCollider sphere in Object.FindObjectsOfType<SphereCollider>())
			{
				Vector3 toCentre = sphere.transform.position - origin;
				float along = Vector3.Dot(toCentre, dir);
				float missSquared = Vector3.Dot(toCentre, toCentre) - along * along;
				float radiusSquared = sphere.radius * sphere.radius;
				if ((layerMask & 1 << sphere.gameObject.layer) == 0 || toCentre.magnitude <= sphere.radius || missSquared > radiusSquared)
				{
					continue;
				}
				float distance = along - Mathf.Sqrt(radiusSquared - missSquared);
				if (distance >= 0 && distance <= maxDistance && (hitInfo.collider == null || distance < hitInfo.distance))
				{
					hitInfo.collider = sphere;
					hitInfo.distance = distance;
				}
			}
			return hitInfo.collider != null;
		}
	}

	// No navmesh: a path is the straight line from the agent to its destination.
	public class NavMeshAgent : Component
	{
		public float speed = 3.5f;
		public NavMeshPath path = new NavMeshPath();

		public Vector3 destination { get; private set; }

		public bool SetDestination(Vector3 target)
		{
			destination = target;
			path.corners = new[] { transform.position, target };
			return true;
		}

		public void ResetPath()
		{
			path.corners = new Vector3[0];
			destination = transform.position;
		}

		public Vector3 desiredVelocity
		{
			get { return path.corners.Length < 2 ? Vector3.zero : (path.corners[1] - transform.position).normalized * speed; }
		}
	}

	public class NavMeshPath
	{
		public Vector3[] corners = new Vector3[0];
	}

	// Read from a plain text controller file: one transition a line, "from to condition", the
	// condition a bool parameter or !name for false; the first state is the default and the file
	// name is the layer's.
	public class RuntimeAnimatorController : Object
	{
		internal List<string[]> Transitions = new List<string[]>();

		public RuntimeAnimatorController(string path)
		{
			name = Path.GetFileNameWithoutExtension(path);
			foreach (string line in File.ReadAllLines(path))
			{
				if (line.Trim() != "") Transitions.Add(line.Split(' ', StringSplitOptions.RemoveEmptyEntries));
			}
		}
	}

	public struct AnimatorStateInfo
	{
		public int nameHash;
	}

	public class Animator : Component
	{
		RuntimeAnimatorController _controller;
		string _state;
		Dictionary<string, int> _parameters = new Dictionary<string, int>();

		public RuntimeAnimatorController runtimeAnimatorController
		{
			get { return _controller; }
			set
			{
				_controller = value;
				_state = value == null ? null : value.Transitions[0][0];
			}
		}

		public int layerCount { get { return _controller == null ? 0 : 1; } }

		public static int StringToHash(string name) { return name.GetHashCode(); }

		public void SetBool(string name, bool value) { _parameters[name] = value ? 1 : 0; }
		public bool GetBool(string name) { return GetInteger(name) != 0; }
		public void SetInteger(string name, int value) { _parameters[name] = value; }

		public int GetInteger(string name)
		{
			int value;
			_parameters.TryGetValue(name, out value);
			return value;
		}

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			return new AnimatorStateInfo { nameHash = StringToHash(_controller.name + "." + _state) };
		}

		// Takes the first transition out of the current state whose condition holds.
		internal void Transit()
		{
			if (_controller == null)
			{
				return;
			}
			foreach (string[] t in _controller.Transitions)
			{
				if (t[0] == _state && GetBool(t[2].TrimStart('!')) != t[2].StartsWith("!"))
				{
					_state = t[1];
					return;
				}
			}
		}
	}

	public class Camera : Component
	{
		public static Camera main { get { return Object.FindObjectOfType<Camera>(); } }
	}

	public class AudioClip : Object { }

	public class AudioSource : Component
	{
		// No sound device: writes a console line.
		public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume)
		{
			Console.WriteLine("sound " + clip + " at " + position + ", volume " + volume.ToString("F2"));
		}
	}

	public class ParticleSystem : Component
	{
		public Color startColor = Color.white;
		public int maxParticles = 1000;
		public float startSize = 1;

		public bool isPlaying { get; private set; }

		public void Play() { isPlaying = true; }
	}

	public class TextMesh : Component
	{
		public string text;
	}
}
