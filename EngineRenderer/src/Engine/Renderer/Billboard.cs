/*
 * Wraps a native billboard; every getter reads fresh from the native object, and every setter
 * writes straight through it. Position, colour and texture rectangle are copied out as floats read
 * at 4-byte steps from the native struct's start, so each result is a snapshot that later native
 * changes do not update. Dimensions can be overridden per billboard with SetDimensions and cleared
 * with ResetDimensions, and HasOwnDimensions reports which state is active.
 */
using System;
using System.Runtime.InteropServices;
using Engine.MathEx;

namespace Engine.Renderer
{
	public class Billboard
	{
		internal unsafe Ogre.Billboard* realObject;

		public unsafe Radian Rotation
		{
			get
			{
				Ogre.Radian* rotation = Module1.GetBillboardRotation(realObject);
				return new Radian(Module1.GetRadianValue(rotation));
			}
		}

		public unsafe Vec3 Position
		{
			get
			{
				Ogre.Vector3* ptr = Module1.GetBillboardPosition(realObject);
				// Three consecutive floats at byte offsets 0, 4 and 8 become X, Y and Z.
				return new Vec3(*(float*)ptr, *(float*)((IntPtr)ptr + 4), *(float*)((IntPtr)ptr + 8));
			}
		}

		public unsafe void SetDimensions(Vec2 size)
		{
			Module1.SetBillboardDimensions(realObject, size.X, size.Y);
		}

		public unsafe void ResetDimensions()
		{
			Module1.ResetBillboardDimensions(realObject);
		}

		/// <summary>
		/// The bool crosses the managed boundary as a single byte.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool HasOwnDimensions()
		{
			return Module1.HasBillboardOwnDimensions(realObject);
		}

		public unsafe Vec2 GetOwnDimensions()
		{
			return new Vec2(Module1.GetBillboardOwnWidth(realObject), Module1.GetBillboardOwnHeight(realObject));
		}

		public unsafe ColorValue Color
		{
			get
			{
				Ogre.ColourValue* ptr = Module1.GetBillboardColour(realObject);
				// Four consecutive floats at offsets 0, 4, 8 and 12 are passed to ColorValue in
				// that order.
				return new ColorValue(*(float*)ptr, *(float*)((IntPtr)ptr + 4), *(float*)((IntPtr)ptr + 8), *(float*)((IntPtr)ptr + 12));
			}
		}

		public unsafe ushort TexcoordIndex
		{
			get
			{
				return Module1.GetBillboardTexcoordIndex(realObject);
			}
			set
			{
				Module1.SetBillboardTexcoordIndex(realObject, value);
			}
		}

		public unsafe Rect GetTexcoordRect()
		{
			Ogre.NativeRect* ptr = Module1.GetBillboardTexcoordRect(realObject);
			// Same four-float read as Color, with the values passed to Rect in struct order.
			return new Rect(*(float*)ptr, *(float*)((IntPtr)ptr + 4), *(float*)((IntPtr)ptr + 8), *(float*)((IntPtr)ptr + 12));
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool IsUseTexcoordRect()
		{
			return Module1.IsBillboardUseTexcoordRect(realObject);
		}

		internal unsafe Billboard(Ogre.Billboard* realObject)
		{
			this.realObject = realObject;
		}

		/// <summary>
		/// Values run row by row from the top left: row times 3 plus column, so CenterRight is 1 *
		/// 3 + 2 = 5.
		/// </summary>
		public enum Origin
		{
			BottomRight = 8,
			BottomCenter = 7,
			BottomLeft = 6,
			CenterRight = 5,
			Center = 4,
			CenterLeft = 3,
			TopRight = 2,
			TopCenter = 1,
			TopLeft = 0
		}

		public enum RotationType
		{
			Texcoord = 1,
			Vertex = 0
		}

		public enum Type
		{
			PerpendicularSelf = 4,
			PerpendicularCommon = 3,
			OrientedSelf = 2,
			OrientedCommon = 1,
			Point = 0
		}
	}
}
