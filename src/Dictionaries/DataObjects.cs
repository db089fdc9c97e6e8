/*
 * Maps the JSON that describes a set of sprite objects: a meta block with a type and a root path,
 * then an array of entries. Each entry carries an id, a relative path, flags, optional nine-slice
 * offsets and a pixels-per-unit value. OneObject keeps its flags and offsets private and answers
 * the border, Resources and preload queries that the cache and manager use.
 */
using System.ComponentModel;
using Newtonsoft.Json;
using UnityEngine;

namespace Elrolix.Dictionaries
{
	public class ObjectsMeta
	{
		[JsonProperty("type")]
		internal readonly DataObjectType Type;
		[JsonProperty("rootPath")]
		public readonly string RootPath;
	}

	public class IxvotraObjectOffsets
	{
		[JsonProperty]
		private int top;
		[JsonProperty]
		private int bottom;
		[JsonProperty]
		private int right;
		[JsonProperty]
		private int left;

		[JsonIgnore] 
		public int Top => top;
		[JsonIgnore] 
		public int Bottom => bottom;
		[JsonIgnore] 
		public int Right => right;
		[JsonIgnore] 
		public int Left => left;
	}

	public class OneObject
	{
		private const DataObjectFlag SAVE_OR_PRELOAD = DataObjectFlag.SaveInResources | DataObjectFlag.Preload;
		
		[JsonProperty("ixvotraId")]
		public readonly string IxvotraId;

		[JsonProperty("path")]
		public readonly string Path;
		
		[JsonProperty("flags")]
		private readonly DataObjectFlag Flags;
		
		[JsonProperty("offsets")]
		private readonly IxvotraObjectOffsets Offsets;
		
		/// <summary>
		/// When the JSON omits pixelsPerUnit, Populate fills the field with 100 rather than leaving
		/// it at 0.
		/// </summary>
		[JsonProperty("pixelsPerUnit", DefaultValueHandling = DefaultValueHandling.Populate), DefaultValue(100)]
		public readonly int PixelsPerUnit;

		/// <summary>
		/// Missing offsets give a zero border; the component order (left, bottom, right, top) is
		/// the x, y, z, w layout that Sprite.Create expects for borders.
		/// </summary>
		public Vector4 GetBorder()
		{
			if (Offsets == null)
				return Vector4.zero;
			return new Vector4(Offsets.Left, Offsets.Bottom, Offsets.Right, Offsets.Top);
		}

		public bool ShouldSaveInResources()
		{
			return (Flags & DataObjectFlag.SaveInResources) != 0;
		}
		
		/// <summary>
		/// True when either flag is set, so an object marked only SaveInResources also preloads.
		/// </summary>
		public bool ShouldPreload()
		{
			return (Flags & SAVE_OR_PRELOAD) != 0;
		}
	}

	public class DataObjects
	{
		[JsonProperty("meta")]
		public readonly ObjectsMeta Meta;
		
		[JsonProperty("objects")]
		public readonly OneObject[] Objects;
	}
}
