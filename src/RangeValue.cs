/*
 * Holds a closed float interval, or a single value when min and max match within Utils.FloatEqual,
 * and draws random numbers from it.
 */
using System;
using UnityEngine;

namespace Infrastructure;

[Serializable]
public class RangeValue
{
	public float min;

	public float max;

	public bool single;

	public RangeValue(float val)
	{
		min = (max = val);
		single = true;
	}

	public RangeValue(float min, float max)
	{
		this.min = min;
		this.max = max;
		single = Utils.FloatEqual(min, max);
	}

	/// <summary>
	/// Parses "min,max" or a single number; "2,5" gives 2 to 5, and "3" gives a single 3.
	/// </summary>
	public RangeValue(string val)
	{
		string[] parts = val.Split(',');
		min = parts[0].ParseFloat();
		max = ((parts.Length > 1) ? parts[1].ParseFloat() : min);
		single = Utils.FloatEqual(min, max);
	}

	public float GetRandomFloat(RandomGenerator r = null)
	{
		if (r == null)
		{
			r = RandomGenerator.Instance;
		}
		if (single)
		{
			return min;
		}
		return r.RangeFloat(min, max);
	}

	public int GetRandomInt(RandomGenerator r = null)
	{
		if (r == null)
		{
			r = RandomGenerator.Instance;
		}
		if (single)
		{
			return Mathf.RoundToInt(min);
		}
		// Both bounds are rounded to ints, and the upper bound passed on is the rounded max plus
		// one.
		return r.RangeInt(Mathf.RoundToInt(min), Mathf.RoundToInt(max) + 1);
	}

	public bool IsInRange(float val)
	{
		if (val >= min)
		{
			return val <= max;
		}
		return false;
	}

	public bool IsInRange(int val)
	{
		// Integers get a 0.0001 tolerance at both ends, unlike the exact float overload.
		if ((float)val >= min - 0.0001f)
		{
			return (float)val <= max + 0.0001f;
		}
		return false;
	}

	public override string ToString()
	{
		return $"{min}-{max}";
	}

	public float Lerp(float val)
	{
		return Mathf.Lerp(min, max, val);
	}

	public float InverseLerp(float val)
	{
		return Mathf.InverseLerp(min, max, val);
	}
}
