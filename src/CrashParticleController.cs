/*
 * Drives one crash or scratch effect. The caller instantiates a copy, activates it, and sets its
 * paint colour and impact. PlayParticle then starts every glass and paint system and destroys the
 * copy three seconds later.
 */
using UnityEngine;

public class CrashParticleController : MonoBehaviour
{
	public ParticleSystem[] GlassParticle;
	public ParticleSystem[] PaintParticle;

	public void PlayParticle()
	{
		foreach (var particle in PaintParticle) {
			particle.Play();
		}
		foreach(var particle in GlassParticle)
		{
			particle.Play();
		}

		Invoke("RemoveParticle", 3);
	}

	private void RemoveParticle()
	{
		DestroyImmediate(this.gameObject);
	}

	public void SetPaintColor(Color color)
	{
		foreach (var particle in PaintParticle) {
			particle.startColor = color;
		}
	}

	public void SetImpactValue(float value)
	{
		// Scaling multiplies the copy's current values, so an impact of 0.5 on 40 max particles
		// leaves 20.
		value = Mathf.Clamp01(value);

		foreach(var particle in GlassParticle){
			particle.maxParticles = Mathf.RoundToInt(value * particle.maxParticles);
		}
		foreach(var particle in PaintParticle){
			particle.maxParticles = Mathf.RoundToInt(value * particle.maxParticles);
			particle.startSize = particle.startSize * value;
		}
	}
}
