/*
 * Defines fixed minimum and maximum graph scale values, exposed only through read-only static
 * properties.
 */
using UnityEngine;
using UnityEditor;

namespace Opsive.GraphDesigner.Editor
{
	/// <summary>
	/// Contains Graph Designer constants.
	/// </summary>
	public static class Constants
	{
		private const float c_MinScaleAmount = 0.1f;
		private const float c_MaxScaleAmount = 4f;

		public static float MinScaleAmount { get { return c_MinScaleAmount; } }
		public static float MaxScaleAmount { get { return c_MaxScaleAmount; } }
	}
}
