/*
 * Plain data for one discovered mod; Key is the folder path, so mods are told apart by where they
 * live.
 */
using UnityEngine;

namespace Infrastructure;

public class MyModInfo : IIdentifiable
{
	public enum Visibility
	{
		Public,
		Friends,
		Private
	}

	public ulong uid;

	public string modFolder;

	public string title;

	public string description;

	public string[] tags;

	public Visibility visibility = Visibility.Private;

	public Sprite image;

	public string creatorName;

	public string Key => modFolder;
}
