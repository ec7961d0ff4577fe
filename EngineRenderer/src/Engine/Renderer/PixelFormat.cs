namespace Engine.Renderer
{
	/// <summary>
	/// The layout of a pixel in memory; the names give the bits of each component.
	/// </summary>
	public enum PixelFormat
	{
		Unknown = 0,
		L8 = 1,
		L16 = 2,
		A8 = 3,
		A4L4 = 4,
		ByteLA = 5,
		R5G6B5 = 6,
		B5G6R5 = 7,
		A4R4G4B4 = 8,
		A1R5G5B5 = 9,
		R8G8B8 = 10,
		B8G8R8 = 11,
		A8R8G8B8 = 12,
		A8B8G8R8 = 13,
		B8G8R8A8 = 14,
		A2R10G10B10 = 15,
		A2B10G10R10 = 16,
		DXT1 = 17,
		DXT2 = 18,
		DXT3 = 19,
		DXT4 = 20,
		DXT5 = 21,
		FLOAT16_RGB = 22,
		FLOAT16_RGBA = 23,
		FLOAT32_RGB = 24,
		FLOAT32_RGBA = 25,
		X8R8G8B8 = 26,
		X8B8G8R8 = 27,
		R8G8B8A8 = 28,
		Depth = 29,
		ShortRGBA = 30,
		R3G3B2 = 31,
		FLOAT16_R = 32,
		FLOAT32_R = 33,
		ShortGR = 34,
		FLOAT16_GR = 35,
		FLOAT32_GR = 36,
		ShortRGB = 37,
	}
}
