/*
 * The clip bank, and the engine rules that the game's doors, turrets, effects, decals and debug menu
 * rest on: a clip that does not loop stops at its end, a sound and a particle effect stop after their
 * length, a point seen by a camera maps into its part of the screen, a GUI button answers the host's
 * click, and a download is waited for by the coroutine that yields it.
 */
using System.Collections;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;
using Xunit;

public class MediaJobsTests : EngineTest
{
	[Fact]
	public void SoundBankCyclesItsClipsInOrderAndGivesThemByIndex()
	{
		AudioClip a = new AudioClip { name = "a" }, b = new AudioClip { name = "b" };
		SoundBank bank = new SoundBank { _sounds = new[] { a, b } };

		Assert.Equal(new[] { a, b, a, b }, new[] { bank.GetRandomClip(), bank.GetRandomClip(), bank.GetRandomClip(), bank.GetRandomClip() });
		Assert.Same(b, bank.GetClip(1));
		Assert.Null(bank.GetClip(2));
		Assert.Null(new SoundBank { _sounds = new AudioClip[0] }.GetRandomClip());
	}

	[Fact]
	public void AClipThatDoesNotLoopStopsAtItsEndAndACrossFadeStopsTheOldOne()
	{
		Animation anim = new GameObject("Door", typeof(Animation)).animation;
		anim.AddClip(new AnimationClip { name = "open", length = 0.5f }, "open");
		anim.AddClip(new AnimationClip { name = "idle", length = 0.5f, wrapMode = WrapMode.Loop }, "idle");

		anim.Play("open");
		Engine.Run(10);
		Assert.True(anim.isPlaying);
		Assert.Equal(10f / 15f, anim["open"].normalizedTime, 3);
		Engine.Run(6);
		Assert.False(anim.isPlaying);

		anim.Play("idle");
		Engine.Run(30);
		Assert.True(anim.IsPlaying("idle"));
		anim.CrossFade("open", 0.2f);
		Engine.Run(3);
		Assert.True(anim.IsPlaying("idle") && anim["idle"].weight > 0f && anim["idle"].weight < 1f);
		Engine.Run(4);
		Assert.False(anim.IsPlaying("idle"));
		Assert.Equal(1f, anim["open"].weight);
	}

	[Fact]
	public void ASoundPlaysForItsLengthUnlessItLoopsAndAnEffectForItsDuration()
	{
		GameObject turret = new GameObject("Turret", typeof(AudioSource), typeof(ParticleSystem));
		AudioSource source = turret.audio;
		ParticleSystem sparks = turret.particleSystem;
		sparks.loop = false;
		sparks.duration = 1f;

		source.PlayOneShot(new AudioClip { length = 0.5f });
		Assert.True(source.isPlaying && sparks.isPlaying);
		Engine.Run(16);
		Assert.False(source.isPlaying);
		Assert.True(sparks.isPlaying);
		Engine.Run(15);
		Assert.False(sparks.isPlaying);

		source.clip = new AudioClip { length = 0.5f };
		source.loop = true;
		source.Play();
		Engine.Run(40);
		Assert.True(source.isPlaying);
		source.Pause();
		Assert.False(source.isPlaying);
	}

	[Fact]
	public void WorldPointsMapIntoTheCameraRectAndBack()
	{
		Engine.SetScreenSize(800, 600);
		Camera cam = new GameObject("Left eye", typeof(Camera)).camera;
		cam.transform.position = new Vector3(0f, 2f, 0f);
		cam.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
		cam.rect = new Rect(0f, 0f, 0.5f, 1f);

		Assert.True(Vector3.Distance(new Vector3(200f, 300f, 10f), cam.WorldToScreenPoint(new Vector3(10f, 2f, 0f))) < 1e-3f);
		Vector3 up = cam.WorldToViewportPoint(new Vector3(10f, 2f + 10f * (float)System.Math.Tan(System.Math.PI / 6), 0f));
		Assert.Equal(0.5f, up.x, 4);
		Assert.Equal(1f, up.y, 4);

		Vector3 world = new Vector3(7f, 3f, -1.5f);
		Assert.True(Vector3.Distance(world, cam.ScreenToWorldPoint(cam.WorldToScreenPoint(world))) < 1e-3f);
		Ray ray = cam.ScreenPointToRay(cam.WorldToScreenPoint(world));
		Assert.True(Vector3.Angle(world - cam.transform.position, ray.direction) < 0.01f);
	}

	class Panel : MonoBehaviour
	{
		public int presses;
		void OnGUI()
		{
			GUILayout.Label("Players: 1");
			if (GUILayout.Button("Refresh"))
				presses++;
		}
	}

	[Fact]
	public void AGuiButtonIsPressedInTheFrameAfterTheHostClicksIt()
	{
		Panel panel = new GameObject("Menu").AddComponent<Panel>();
		Engine.Step();
		Assert.Equal(new[] { "Players: 1", "Refresh" }, Engine.GuiTexts());

		Engine.ClickGui("Refresh");
		Assert.Equal(0, panel.presses);
		Engine.Run(3);
		Assert.Equal(1, panel.presses);
	}

	class Downloader : MonoBehaviour
	{
		public string url, result;
		IEnumerator Start()
		{
			WWW www = new WWW(url);
			yield return www;
			result = www.error ?? www.text;
		}
	}

	[Fact]
	public void ACoroutineWaitsForADownload()
	{
		TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		using HttpListener server = new HttpListener();
		server.Prefixes.Add("http://127.0.0.1:" + port + "/");
		server.Start();
		ThreadPool.QueueUserWorkItem(_ =>
		{
			try
			{
				for (int i = 0; i < 2; i++)
				{
					HttpListenerContext context = server.GetContext();
					byte[] body = Encoding.UTF8.GetBytes("Level1.unity;Level2.unity");
					context.Response.StatusCode = context.Request.Url.AbsolutePath == "/list" ? 200 : 404;
					context.Response.OutputStream.Write(body, 0, body.Length);
					context.Response.Close();
				}
			}
			catch (System.Exception) { }
		});
		Downloader list = new GameObject("List").AddComponent<Downloader>();
		list.url = "http://127.0.0.1:" + port + "/list";
		Downloader missing = new GameObject("Missing").AddComponent<Downloader>();
		missing.url = "http://127.0.0.1:" + port + "/nothing";

		for (int i = 0; i < 500 && (list.result == null || missing.result == null); i++)
		{
			Engine.Step();
			Thread.Sleep(10);
		}

		Assert.Equal("Level1.unity;Level2.unity", list.result);
		Assert.Equal("404 Not Found", missing.result);
	}
}
