/*
 * Listens to Coin.OnPicked, moves its particle system to each picked coin, and emits 20 particles.
 */
using UnityEngine;

public class CoinParticles : MonoBehaviour
{
	[SerializeField] private ParticleSystem _poufParticles;

	private void Start ()
	{
		Coin.OnPicked += PlayPoufAnimation;
	}

	private void PlayPoufAnimation (Coin c)
	{
		transform.position = c.transform.position;
		_poufParticles.Emit(20);
	}

	private void OnDestroy ()
	{
		Coin.OnPicked -= PlayPoufAnimation;
	}
}
