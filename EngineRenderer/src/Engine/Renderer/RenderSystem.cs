/*
 * Wraps the native render system. The constructor records the native pointer, classifies the GPU
 * from the device description and publishes itself as the static Instance. Capabilities are
 * wrapped lazily on first read. Device-loss checks read the native state, and DoEvent relays
 * native events to subscribers of RenderSystemEvent.
 */
using System;
using Engine.MathEx;

namespace Engine.Renderer
{
	/// <summary>
	/// The render system the renderer draws through.
	/// </summary>
	public class RenderSystem
	{
		internal static RenderSystem instance;
		internal static long nextGuiRendererUniqueIdentifier;

		internal unsafe Ogre.RenderSystem* realObject;
		internal GPUCodeNames gpuCodeName;
		RenderSystemCapabilities capabilities;

		public enum MaxPixelShaders
		{
			Auto,
			None,
			PS11,
			PS14,
			PS20,
			PS2x,
			PS30,
		}

		public enum MaxVertexShaders
		{
			Auto,
			None,
			VS11,
			VS20,
			VS2x,
			VS30,
		}

		public delegate void RenderSystemEventDelegate( string name );
		public event RenderSystemEventDelegate RenderSystemEvent;

		internal unsafe RenderSystem( Ogre.RenderSystem* realObject )
		{
			this.realObject = realObject;
			gpuCodeName = Module1.DetectGpuCodeName( new string( realObject->getDeviceDescription() ) );
			instance = this;
		}

		public static RenderSystem Instance
		{
			get { return instance; }
		}

		public GPUCodeNames GPUCodeName
		{
			get { return gpuCodeName; }
		}

		public bool GPUIsGeForce()
		{
			// GeForce codes run from GeForce_Unknown up to, but not including, Radeon_Unknown, and
			// every code from Radeon_Unknown on counts as Radeon, so the two tests never both
			// hold.
			return gpuCodeName >= GPUCodeNames.GeForce_Unknown && gpuCodeName < GPUCodeNames.Radeon_Unknown;
		}

		public bool GPUIsRadeon()
		{
			return gpuCodeName >= GPUCodeNames.Radeon_Unknown;
		}

		public unsafe RenderSystemCapabilities Capabilities
		{
			get
			{
				if( capabilities == null )
					capabilities = new RenderSystemCapabilities( realObject->getCapabilities() );
				return capabilities;
			}
		}

		public unsafe bool IsDeviceLost()
		{
			return realObject->deviceLost;
		}

		public unsafe bool IsDeviceLostByTestCooperativeLevel()
		{
			return realObject->testCooperativeLevel();
		}

		/// <summary>
		/// Packs the colour as the device expects it: ARGB, 8 bits per channel.
		/// </summary>
		public uint ConvertColorValue( ColorValue color )
		{
			// Example: Alpha 1, Red 0.5, Green 0 and Blue 2 give the bytes 255, 128, 0 and 255,
			// which pack to 0xFF8000FF.
			return ( ToByte( color.Alpha ) << 24 ) | ( ToByte( color.Red ) << 16 ) | ( ToByte( color.Green ) << 8 ) |
				ToByte( color.Blue );
		}

		static uint ToByte( float value )
		{
			// Clamps to 0..1 before scaling and adds one half, so the cast rounds to the nearest
			// value instead of truncating; for example, 0.5 gives 128.
			return (uint)( Math.Max( 0, Math.Min( 1, value ) ) * 255 + .5f );
		}

		internal void DoEvent( string name )
		{
			// Copying the delegate first means a handler removed between the test and the call
			// cannot leave a null to invoke.
			RenderSystemEventDelegate handler = RenderSystemEvent;
			if( handler != null )
				handler( name );
		}
	}
}
