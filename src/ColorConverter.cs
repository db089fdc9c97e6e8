/*
 * Serializes Unity Color values to JSON as "#RRGGBBAA" strings and reads them back through Unity's
 * HTML color parser. RGBAToHex rounds each clamped channel to a byte, and HexToRGB parses 3-, 4-,
 * 6- and 8-digit codes on its own. CanConvert returns true for any type.
 */
using Newtonsoft.Json;
using System;
using UnityEngine;

namespace Elrolix
{
    [Preserve(AllMembers = true)]
	public class ColorConverter : JsonConverter
	{
		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			// The cast unboxes to Color, so a value of any other type throws InvalidCastException.
			serializer.Serialize(writer, RGBAToHex((Color)value));
		}
 
		public override object ReadJson(JsonReader reader, Type objectType, object existingValue,
			JsonSerializer serializer)
		{
			// Any string Unity's parser rejects becomes white instead of failing the read.
			if (!ColorUtility.TryParseHtmlString(serializer.Deserialize<string>(reader), out Color c))
				c = Color.white;
			
			return c;
		}
 
		public override bool CanConvert(Type objectType)
		{
			return true;
		}
		
		
		/// <summary>
		/// Example: Color(1, 0.5, 0, 1) gives bytes 255, 128, 0, 255, written as "#FF8000FF".
		/// </summary>
		public static string RGBAToHex(Color c)
		{
			// For each value, convert it to a Float, to 255, to a byte, to a hexadecimal,
			//  pad it with zeroes, and then jam it all together.
			return String.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", ToByte(c.r), ToByte(c.g), ToByte(c.b), ToByte(c.a));		
		}
		
		public static Color HexToRGB(string colorCode)
		{
			// Every leading '#' is removed, even a repeated one.
			colorCode = colorCode.TrimStart('#');
 
			switch(colorCode.Length)
			{
				// Short form doubles each digit, so "F80" gives 0xFF, 0x88, 0x00 with alpha 255.
				case 3:
					string r = colorCode.Substring(0, 1);
					string g = colorCode.Substring(1, 1); 
					string b = colorCode.Substring(2, 1); 
					return new Color32( byte.Parse(r+r, System.Globalization.NumberStyles.HexNumber),
					byte.Parse(g+g, System.Globalization.NumberStyles.HexNumber),
					byte.Parse(b+b, System.Globalization.NumberStyles.HexNumber),
					255);
				case 4:
					string r4 = colorCode.Substring(0, 1);
					string g4 = colorCode.Substring(1, 1);
					string b4 = colorCode.Substring(2, 1);
					string a4 = colorCode.Substring(3, 1);
					return new Color32( byte.Parse(r4+r4, System.Globalization.NumberStyles.HexNumber),
					byte.Parse(g4+g4, System.Globalization.NumberStyles.HexNumber),
					byte.Parse(b4+b4, System.Globalization.NumberStyles.HexNumber),
					byte.Parse(a4+a4, System.Globalization.NumberStyles.HexNumber));
				// A 7-digit code gets alpha 255 and digits past the eighth are ignored. Fewer than
				// 6 digits makes Substring throw.
				default:
					return new Color32( byte.Parse(colorCode.Substring(0,2), System.Globalization.NumberStyles.HexNumber),
					byte.Parse(colorCode.Substring(2,2), System.Globalization.NumberStyles.HexNumber),
					byte.Parse(colorCode.Substring(4,2), System.Globalization.NumberStyles.HexNumber),
					colorCode.Length >= 8 ? byte.Parse(colorCode.Substring(6,2), System.Globalization.NumberStyles.HexNumber) : (byte)255);
			}
		}
		
		/// <summary>
		/// Adding 0.5 before truncation rounds to the nearest byte, so 0.5 gives 128.
		/// </summary>
		private static byte ToByte(float f)
		{
			f = Mathf.Clamp01(f);
			return (byte)(f * 255f + .5f);
		}
	}
}
