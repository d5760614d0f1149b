// Stand-in for GoKit (Go, GoTweenConfig, GoTween, GoEaseType): property tweens set by reflection, advanced every frame by a hidden driver.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>
/// This stub has only two ease types, while GoKit's GoEaseType has many more curves.
/// </summary>
public enum GoEaseType { Linear, QuadOut }

public class GoTweenConfig
{
	internal class FloatProp { public string name; public float value; }
	internal float delay;
	internal GoEaseType easeType = GoEaseType.Linear;
	internal List<FloatProp> props = new List<FloatProp>();
	internal Action<AbstractGoTween> onCompleteHandler;

	public GoTweenConfig setDelay(float seconds) { delay = seconds; return this; }
	public GoTweenConfig setEaseType(GoEaseType type) { easeType = type; return this; }
	public GoTweenConfig onComplete(Action<AbstractGoTween> handler) { onCompleteHandler = handler; return this; }
	/// <summary>
	/// This stub tweens float properties only, while GoKit's GoTweenConfig can also tween vectors,
	/// colours and other property types.
	/// </summary>
	public GoTweenConfig floatProp(string propertyName, float endValue)
	{
		props.Add(new FloatProp { name = propertyName, value = endValue });
		return this;
	}
}

public abstract class AbstractGoTween
{
	internal float duration, delay, elapsed;
	internal bool isComplete;
	internal abstract void Advance(float dt);
}

public class GoTween : AbstractGoTween
{
	readonly object target;
	readonly GoTweenConfig config;
	float[] start;
	bool begun;

	internal GoTween(object target, float duration, GoTweenConfig config)
	{
		this.target = target;
		this.duration = duration;
		this.config = config;
		delay = config.delay;
	}

	internal override void Advance(float dt)
	{
		elapsed += dt;
		float t = elapsed - delay;
		if (t < 0f) return;
		if (target is UnityEngine.Object && (UnityEngine.Object)target == null) { isComplete = true; return; }
		if (!begun)
		{
			begun = true;
			start = new float[config.props.Count];
			for (int i = 0; i < start.Length; i++) start[i] = Convert.ToSingle(Access(config.props[i].name, null));
		}
		float k = Ease(config.easeType, duration > 0f ? Mathf.Clamp01(t / duration) : 1f);
		for (int i = 0; i < start.Length; i++)
		{
			GoTweenConfig.FloatProp p = config.props[i];
			Access(p.name, start[i] + (p.value - start[i]) * k);
		}
		if (t >= duration)
		{
			isComplete = true;
			if (config.onCompleteHandler != null) config.onCompleteHandler(this);
		}
	}

	object Access(string name, object value)
	{
		const BindingFlags f = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
		PropertyInfo pi = target.GetType().GetProperty(name, f);
		if (pi != null) { if (value == null) return pi.GetValue(target, null); pi.SetValue(target, Convert.ChangeType(value, pi.PropertyType), null); return null; }
		FieldInfo fi = target.GetType().GetField(name, f);
		if (fi == null) throw new ArgumentException("GoTween: " + target.GetType().Name + " has no property or field " + name);
		if (value == null) return fi.GetValue(target);
		fi.SetValue(target, Convert.ChangeType(value, fi.FieldType));
		return null;
	}

	static float Ease(GoEaseType type, float t)
	{
		switch (type)
		{
			case GoEaseType.QuadOut: return -t * (t - 2f);
			default: return t;
		}
	}
}

public static class Go
{
	static readonly List<AbstractGoTween> tweens = new List<AbstractGoTween>();
	static GoDriver driver;

	public static GoTween to(object target, float duration, GoTweenConfig config)
	{
		if (driver == null)
		{
			tweens.Clear();
			GameObject go = new GameObject("GoKit");
			UnityEngine.Object.DontDestroyOnLoad(go);
			driver = go.AddComponent<GoDriver>();
		}
		GoTween tween = new GoTween(target, duration, config);
		tweens.Add(tween);
		return tween;
	}

	internal static void Tick(float dt)
	{
		foreach (AbstractGoTween t in tweens.ToArray())
		{
			if (!t.isComplete) t.Advance(dt);
			if (t.isComplete) tweens.Remove(t);
		}
	}
}

sealed class GoDriver : MonoBehaviour
{
	void Update() { Go.Tick(Time.deltaTime); }
}
