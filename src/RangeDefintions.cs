/*
 * Maps float keys to values, answering a query with the nearest key at or below it, through a
 * balanced binary tree built once from config. BuildTree splits the sorted entries into halves,
 * and only leaves hold values. Each inner node stores the smallest key of its upper half for
 * routing and the largest key in its subtree for the ceiling search. A query below the smallest
 * key falls to the first leaf.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Infrastructure;

public class RangeDefintions<T> : ICreateFromConfig
{
	public class Node
	{
		public float key;

		public float maxKey;

		public T val;

		public Node lowerNode;

		public Node higherEqualNode;
	}

	protected Node root;

	public List<KeyValuePair<RangeValue, T>> GetAllRanges(float min, float max)
	{
		List<KeyValuePair<RangeValue, T>> ranges = new List<KeyValuePair<RangeValue, T>>();
		float upper = max;
		// Walks leaves from the highest key down and gives each key the range from itself up to
		// the previous key, starting at max, then stops after the first key at or below min.
		// Example: with keys 0,10,20, min 5 and max 15, key 20 is skipped, then (10,15) and (0,10)
		// are added, and after reversing and clamping the result is (5,10),(10,15).
		foreach (Node node in GetAllNodes().Reverse())
		{
			if (node.key > max)
			{
				continue;
			}
			ranges.Add(new KeyValuePair<RangeValue, T>(new RangeValue(node.key, upper), node.val));
			upper = node.key;
			if (node.key <= min)
			{
				break;
			}
		}
		ranges.Reverse();
		ranges[0].Key.min = min;
		return ranges;
	}

	public IEnumerable<Node> GetAllNodes()
	{
		List<Node> nodes = new List<Node>();
		GetAllNodesRecursive(root, nodes);
		return nodes;
	}

	private void GetAllNodesRecursive(Node node, List<Node> nodes)
	{
		if (node.lowerNode == null)
		{
			nodes.Add(node);
			return;
		}
		GetAllNodesRecursive(node.lowerNode, nodes);
		GetAllNodesRecursive(node.higherEqualNode, nodes);
	}

	public RangeDefintions(ConfigEntity config)
	{
		KeyValuePair<float, T>[] sorted = (from x in ConfigUtils.ParseDictionarySpecificKey<float, T>(config).OrderBy((KeyValuePair<float, T> x) => x.Key)
			select x).ToArray();
		root = BuildTree(sorted, 0, sorted.Length);
	}

	public RangeDefintions(ConfigEntity config, System.Func<object, string, T> entityParser)
	{
		// String keys are turned into floats through a dictionary, so two strings that parse to
		// the same float make ToDictionary throw.
		KeyValuePair<float, T>[] sorted = (from x in ConfigUtils.ParseDictionary(config, null, entityParser).ToDictionary((KeyValuePair<string, T> x) => x.Key.ParseFloat(), (KeyValuePair<string, T> x) => x.Value).OrderBy((KeyValuePair<float, T> x) => x.Key)
			select x).ToArray();
		root = BuildTree(sorted, 0, sorted.Length);
	}

	public T GetValue(float key)
	{
		return GetValue(key, out var _);
	}

	/// <summary>
	/// Example: with keys 0,10,20 the root routes on 10 and its upper child on 20, so GetValue(15)
	/// goes right, then left, and returns 10's value with actualKey 10.
	/// </summary>
	public T GetValue(float key, out float actualKey)
	{
		Node node = root;
		while (node.lowerNode != null)
		{
			node = ((key >= node.key) ? node.higherEqualNode : node.lowerNode);
		}
		actualKey = node.key;
		return node.val;
	}

	public void GetInBetweenValue(float wantedKey, out float progressToNext, out T prevVal, out T nextVal, out float matchingKey)
	{
		Node node = root;
		while (node.lowerNode != null)
		{
			node = ((wantedKey >= node.key) ? node.higherEqualNode : node.lowerNode);
		}
		matchingKey = node.key;
		prevVal = node.val;
		if (matchingKey == wantedKey)
		{
			progressToNext = 0f;
			nextVal = prevVal;
			return;
		}
		Node nextNode = root;
		while (nextNode.lowerNode != null)
		{
			// This second descent finds the smallest key at or above wantedKey: it goes left while
			// the left subtree's maxKey still reaches the key. For 15 with keys 0,10,20 it lands
			// on 20, giving progress (15-10)/(20-10) = 0.5; past the last key both searches end on
			// one leaf and progress is 0.
			nextNode = ((!(wantedKey > nextNode.lowerNode.maxKey)) ? nextNode.lowerNode : nextNode.higherEqualNode);
		}
		nextVal = nextNode.val;
		if (node == nextNode)
		{
			progressToNext = 0f;
		}
		else
		{
			progressToNext = (wantedKey - node.key) / (nextNode.key - node.key);
		}
	}

	protected Node BuildTree(KeyValuePair<float, T>[] array, int sectionStartIndex, int sectionSize)
	{
		if (sectionSize == 0)
		{
			Utils.LogException("Section size 0. Shouldn't happen");
			return null;
		}
		if (sectionSize == 1)
		{
			return new Node
			{
				key = array[sectionStartIndex].Key,
				maxKey = array[sectionStartIndex].Key,
				val = array[sectionStartIndex].Value
			};
		}
		int lowerSize = sectionSize / 2;
		int higherSize = sectionSize - lowerSize;
		return new Node
		{
			key = array[sectionStartIndex + lowerSize].Key,
			maxKey = array[sectionStartIndex + sectionSize - 1].Key,
			lowerNode = BuildTree(array, sectionStartIndex, lowerSize),
			higherEqualNode = BuildTree(array, sectionStartIndex + lowerSize, higherSize)
		};
	}
}
