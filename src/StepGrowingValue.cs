/*
 * Adds up a total that grows by a per-step rate, where the rate changes at steps given by the
 * config keys. Each key starts a segment that runs to the next key, and the last segment runs to
 * int.MaxValue. Example {0:1, 10:2}: GetValue(15) adds 10*1 for the steps up to 10 and 5*2 after
 * that, giving 20, and LastStep is 10. Only an empty config makes GetValue return NaN.
 */
using System.Collections.Generic;
using System.Linq;

namespace Infrastructure;

public class StepGrowingValue : ICreateFromConfig
{
	public class Node
	{
		public int maxStep;

		public float valPerStep;
	}

	protected List<Node> nodes;

	public int LastStep
	{
		get
		{
			if (nodes.Count > 1)
			{
				return nodes[nodes.Count - 2].maxStep;
			}
			return 0;
		}
	}

	public StepGrowingValue(ConfigEntity config)
	{
		nodes = new List<Node>();
		List<KeyValuePair<int, float>> steps = (from x in ConfigUtils.ParseDictionarySpecificKey<int, float>(config, null).OrderBy((KeyValuePair<int, float> x) => x.Key)
			select x).ToList();
		for (int i = 0; i < steps.Count; i++)
		{
			int maxStep = ((i + 1 < steps.Count) ? steps[i + 1].Key : int.MaxValue);
			nodes.Add(new Node
			{
				maxStep = maxStep,
				valPerStep = steps[i].Value
			});
		}
	}

	public float GetValue(int step)
	{
		int prevStep = 0;
		float total = 0f;
		foreach (Node node in nodes)
		{
			if (step <= node.maxStep)
			{
				return total + (step - prevStep) * node.valPerStep;
			}
			total += (node.maxStep - prevStep) * node.valPerStep;
			prevStep = node.maxStep;
		}
		return float.NaN;
	}
}
