/*
 * Bit flags for creating sounds; they combine, e.g. Mode3D | Loop is 0x6.
 */
namespace Engine.SoundSystem
{
	using System;

	[Flags]
	public enum SoundMode
	{
		Mode2D = 0x1,
		Mode3D = 0x2,
		Loop = 0x4,
		Stream = 0x8,
		Software = 0x10,
		Record = 0x20,
	}
}
