/*
 * Launches pooled firework objects forever from a coroutine. Launches start after five seconds and
 * then follow every Interval seconds. Each launch plays a random clip, starts at a random x along
 * this RectTransform's lower part, and tweens to a random height over 0.5 to 1 seconds. Each
 * launch also plays a sound.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Video;

public class FireworksGroup : MonoBehaviour
{
	private void Start()
	{
		base.StartCoroutine(this.LaunchLoop());
	}

	private IEnumerator LaunchLoop()
	{
		yield return new WaitForSeconds(5f);
		for (;;)
		{
			this.LaunchFirework();
			// Interval is read on every pass, so changing it affects the next wait.
			yield return new WaitForSeconds(this.Interval);
		}
	}

	private void LaunchFirework()
	{
		GameObject gameObject = Globe.GameObjectPool.instance.CreateInstance(this.FireworksPrefab.name, this.FireworksPrefab, base.transform);
		Fireworks component = gameObject.GetComponent<Fireworks>();
		// The integer overload excludes the upper bound, giving indices 0 to Length-1.
		int num = Random.Range(0, this.Clips.Length);
		component.PlayClip(this.Clips[num], 1f);
		Rect rect = (gameObject.transform as RectTransform).rect;
		Rect rect2 = (base.transform as RectTransform).rect;
		float num2 = rect2.width / 2f;
		// For a group 1000 high and a firework 200 high, this is 500 - 100 = 400, so the start y
		// is -400.
		float num3 = rect2.height / 2f - rect.height / 2f;
		Vector3 vector = new Vector3(Random.Range(-num2, num2), -num3, 0f);
		gameObject.transform.localRotation = Quaternion.identity;
		gameObject.transform.localPosition = vector;
		Vector3 vector2 = vector;
		float num4 = Random.Range(0.5f, 1f);
		// In that example the target y falls between -400 and 700, up to 300 units above the 400
		// mark.
		vector2.y = Random.Range(-num3, num3 + 300f);
		gameObject.transform.DOLocalMove(vector2, num4, false);
		AudioPlayer.instance.PlayActionOneShort(aa.a.l());
	}

	public GameObject FireworksPrefab;

	public float Interval = 1f;

	public VideoClip[] Clips;
}
