// The start: one scene of the game's scripts, run as the engine would run it, printing what the
// scripts did.
using System;
using UnityEngine;

var scene = new Scene();
CarDriver driver = scene.Ai.CarDriver;
void Report(string when)
{
	Console.WriteLine($"{when}: AI in {scene.AiState}, throttle {driver.ThrottleInput:F2}, brakes {driver.BrakesInput:F2}, steer {driver.SteerInput:F2}");
}

scene.Run(0.5f);
Report("Touring the waypoints");
scene.Sensor.gameObject.SendMessage("OnTriggerEnter", scene.Player.GetComponent<SphereCollider>());
scene.Run(1);
Report("Player in the sensor");
scene.Run(3, aiCanMove: false);
Report("Held still for 3 s");
scene.Run(0.8f);
Report("Backing out, 0.8 s later");
scene.Run(1);
Report("Out, 1 s later");

// The player's car rams the AI car head-on, each time at 20 m/s.
Vector3 heading = scene.Enemy.transform.forward;
scene.Player.transform.position = scene.Enemy.transform.position + heading * 4;
for (int hit = 1; !scene.Enemy.GetComponentInChildren<FixedJoint>(); hit++)
{
	Scene.Hit(scene.Enemy, scene.Player.gameObject, heading * 20, -heading);
	Scene.Hit(scene.Player, scene.Enemy.gameObject, heading * -20, heading);
	Console.WriteLine($"Head-on hit {hit} at 20 m/s: player HP {scene.Player.GetComponentInChildren<TextMesh>().text}, enemy HP {scene.Enemy.GetComponentInChildren<TextMesh>().text}");
}
Console.WriteLine($"Enemy broke: {scene.Enemy.GetComponentsInChildren<FixedJoint>().Length} wheels on joints, engine {scene.Enemy.GetComponent<EngineController>().EngineHealth}, AI active {scene.Ai.gameObject.activeSelf}");
Console.WriteLine($"Player broke: {scene.Player.GetComponentInChildren<FixedJoint>() != null}");
Console.WriteLine($"GameController: {scene.GameController.EnemiesDied} enemies broken, {scene.GameController.EnemiesDiedByPlayer} by the player");
Console.WriteLine($"Far tree at 200 m hidden: {!scene.FarObject.activeSelf}");
