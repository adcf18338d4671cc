/*
 * The "AnimationTree" scene: a robot whose animation a tree drives, built as the editor's tree tool
 * builds one. Its states: Idle; Walk, the walk clip with a breathing clip added over it; Fidget. A
 * "walk" request takes Idle to Walk; Walk goes back to Idle by itself once a second has passed and
 * its clip comes round; after three seconds in Idle it may fidget, now and then, until the fidget clip
 * comes round. The walk clip's added events play a footstep as its time passes them. A stepped update
 * for each state of the tree logs the state every half second, the states on successive frames.
 */
using System.Collections.Generic;
using UnityEngine;

public static class AnimationTreeScenes
{
	public const string AnimationTree = "AnimationTree";

	public static void Register()
	{
		Engine.RegisterScene(AnimationTree, Build);
	}

	static AnimationEventController.AddedAnimationEvent Footstep(float time)
	{
		return new AnimationEventController.AddedAnimationEvent { eventType = AnimationEventController.AddedAnimationEvent.AddedEventType.SoundEffect, eventTime = time, stringParameter = "Footstep" };
	}

	static void Build()
	{
		GameObject sound = new GameObject("Sound", typeof(SoundManager));
		SoundLibrary library = sound.AddComponent<SoundLibrary>();
		library.events = new[] { new SoundLibrary.SoundEvent { name = "Footstep", sounds = LevelScenes.Bank(LevelScenes.Clip("Footstep", 0.2f)) } };
		Scenes.Set(sound.AddComponent<SoundController>(), "_libraries", new List<SoundLibrary> { library });
		new GameObject("SteppedUpdateManager", typeof(SteppedUpdateManager));

		GameObject robot = new GameObject("Robot", typeof(Animation));
		foreach (string clip in new[] { "idle", "walk", "breathe", "fidget" })
			robot.animation.AddClip(new AnimationClip { name = clip, length = clip == "walk" ? 2f : 1f, wrapMode = WrapMode.Loop }, clip);
		AnimationEventController events = robot.AddComponent<AnimationEventController>();
		Scenes.Set(events, "subject", robot.animation);
		// seconds.frames: 15 frames into each second of the walk clip, at 30 frames a second
		Scenes.Set(events, "_eventGroups", new[] { new AnimationEventController.AnimationEventGroup { clipName = "walk", events = new[] { Footstep(0.15f), Footstep(1.15f) } } });

		AT_Tree tree = robot.AddComponent<AT_Tree>();
		AT_State idle = tree.AddState("Idle"), walk = tree.AddState("Walk"), fidget = tree.AddState("Fidget");
		tree.AddAnimation(idle, "idle");
		AT_AdditiveBlend breathing = new AT_AdditiveBlend();
		walk.AddChild(breathing);
		tree.AddAnimation(breathing, "walk");
		tree.AddAnimation(breathing, "breathe");
		tree.AddAnimation(fidget, "fidget");
		tree.AddTransition(idle, walk, 0.2f).AddCondition(new AT_RequestCondition("walk"));
		AT_StateTransition stop = tree.AddTransition(walk, idle, 0.2f);
		stop.AddCondition(new AT_TimedCondition { m_targetTime = 1f });
		stop.AddCondition(new AT_AnimLoopCondition { animationName = "walk" });
		AT_StateTransition bored = tree.AddTransition(idle, fidget, 0.2f);
		bored.AddCondition(new AT_TimedCondition { m_targetTime = 3f, m_resetWhenFromStateNotCurrent = true });
		bored.AddCondition(new AT_ProbabilityCondition { m_probability = 0.1f });
		tree.AddTransition(fidget, idle, 0.2f).AddCondition(new AT_AnimLoopCondition { animationName = "fidget" });
		robot.AddComponent<TreeStateLog>();
	}
}

// Logs the states of its object's animation tree through stepped updates, one for each state.
public class TreeStateLog : MonoBehaviour
{
	void Start()
	{
		foreach (AT_State state in GetComponent<AT_Tree>().m_states)
		{
			AT_State s = state;
			SteppedUpdateManager.instance.RegisterSteppedUpdate(typeof(TreeStateLog), () =>
				Debug.Log("Frame " + Time.frameCount + ": " + name + "'s " + s.m_name + " state, weight " + s.ActualBlendWeight + (s.Current ? ", current" : "")), 15f);
		}
	}
}
