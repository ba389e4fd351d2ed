/*
 * Plays a video clip into a RawImage and tears it down when the clip ends. By default PlayClip
 * allocates a temporary render texture sized to the clip and clears it before playback. When the
 * end is reached, the texture is cleared and released, playback stops and the object is
 * deactivated. Awake caches the player and Start subscribes the end handler, so both must run
 * before PlayClip.
 */
using UnityEngine;
using UnityEngine.Experimental.Rendering;
using UnityEngine.UI;
using UnityEngine.Video;

public class Fireworks : MonoBehaviour
{
	private void Awake()
	{
		this.videoPlayer = base.GetComponent<VideoPlayer>();
	}

	private void Start()
	{
		// The clip-end event drives the whole teardown, so without this subscription textures
		// would never be released.
		this.videoPlayer.loopPointReached += this.OnLoopPointReached;
	}

	private void OnLoopPointReached(VideoPlayer player)
	{
		player.clip = null;
		this.StopVideo(player);
		base.gameObject.SetActive(false);
	}

	public void PlayClip(VideoClip clip, float speed)
	{
		if (this.useTemporaryTexture)
		{
			RawImage component = this.videoPlayer.GetComponent<RawImage>();
			// Sized to the clip's pixels, so a 1280x720 clip gets a 1280x720 texture.
			RenderTexture temporary = RenderTexture.GetTemporary((int)clip.width, (int)clip.height, 2, GraphicsFormat.R8G8B8A8_UNorm);
			component.texture = temporary;
			this.videoPlayer.targetTexture = temporary;
			// Temporary textures can come back from Unity's pool holding old pixels, so it is
			// wiped before the first frame arrives.
			this.ClearRenderTexture(temporary);
		}
		else
		{
			this.ClearTargetTexture(this.videoPlayer);
		}
		this.videoPlayer.playbackSpeed = speed;
		this.videoPlayer.clip = clip;
		this.videoPlayer.Play();
	}

	private void StopVideo(VideoPlayer player)
	{
		RawImage component = player.GetComponent<RawImage>();
		RenderTexture renderTexture = component.texture as RenderTexture;
		this.ClearRenderTexture(renderTexture);
		if (this.useTemporaryTexture)
		{
			// Unhooked from both player and image before release, so neither keeps drawing into a
			// pooled texture.
			player.targetTexture = null;
			component.texture = null;
			RenderTexture.ReleaseTemporary(renderTexture);
		}
		player.Stop();
		player.gameObject.SetActive(false);
	}

	private void ClearTargetTexture(VideoPlayer player)
	{
		RenderTexture renderTexture = player.GetComponent<RawImage>().texture as RenderTexture;
		// The previous active target is restored afterwards, so the clear touches only this
		// texture.
		RenderTexture active = RenderTexture.active;
		RenderTexture.active = renderTexture;
		GL.Clear(true, true, Color.clear);
		RenderTexture.active = active;
	}

	private void ClearRenderTexture(RenderTexture texture)
	{
		RenderTexture active = RenderTexture.active;
		RenderTexture.active = texture;
		GL.Clear(true, true, Color.clear);
		RenderTexture.active = active;
	}

	private VideoPlayer videoPlayer;

	private bool useTemporaryTexture = true;
}
