/*
 * Read-only wrapper over a native render-system capabilities object given at construction. Most
 * properties forward to unmanaged getters. The shader version strings are copied from native
 * character data into managed strings. The two instruction-count properties read integers directly
 * at fixed byte offsets in the native object.
 */
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.ComponentModel.Design;
using Engine.Utils;
using Engine.MathEx;

namespace Engine.Renderer
{
	/// <summary>
	/// Defines an object that contains capability flags for the <see cref="RenderSystem"/>.
	/// </summary>
	public partial class RenderSystemCapabilities
	{
		internal unsafe Ogre.RenderSystemCapabilities* realObject;

		/// <summary>
		/// The pointer is stored as given, and every property reads through it, so the native
		/// object must stay alive while this wrapper is used.
		/// </summary>
		internal unsafe RenderSystemCapabilities( Ogre.RenderSystemCapabilities* realObject )
		{
			this.realObject = realObject;
		}

		public unsafe int NumWorldMatrices
		{
			get { return unmanaged_GetNumWorldMatrices( realObject ); }
		}

		public unsafe int NumTextureUnits
		{
			get { return unmanaged_GetNumTextureUnits( realObject ); }
		}

		public unsafe int StencilBufferBitDepth
		{
			get { return unmanaged_GetStencilBufferBitDepth( realObject ); }
		}

		public unsafe int NumVertexBlendMatrices
		{
			get { return unmanaged_GetNumVertexBlendMatrices( realObject ); }
		}

		public unsafe bool HasCapability( Capabilities capability )
		{
			// The cast depends on the managed Capabilities enum matching the native enum's numeric
			// values.
			return unmanaged_HasCapability( realObject, (Ogre.Capabilities)capability );
		}

		public unsafe string MaxVertexProgramVersion
		{
			// The string constructor copies characters up to the first null terminator from the
			// native character pointer.
			get { return new string( unmanaged_GetStringChars( unmanaged_GetMaxVertexProgramVersion( realObject ) ) ); }
		}

		public unsafe string MaxFragmentProgramVersion
		{
			get { return new string( unmanaged_GetStringChars( unmanaged_GetMaxFragmentProgramVersion( realObject ) ) ); }
		}

		public unsafe int VertexProgramConstantFloatCount
		{
			get { return unmanaged_GetVertexProgramConstantFloatCount( realObject ); }
		}

		public unsafe int VertexProgramConstantIntCount
		{
			get { return unmanaged_GetVertexProgramConstantIntCount( realObject ); }
		}

		public unsafe int VertexProgramConstantBoolCount
		{
			get { return unmanaged_GetVertexProgramConstantBoolCount( realObject ); }
		}

		public unsafe int FragmentProgramConstantFloatCount
		{
			get { return unmanaged_GetFragmentProgramConstantFloatCount( realObject ); }
		}

		public unsafe int FragmentProgramConstantIntCount
		{
			get { return unmanaged_GetFragmentProgramConstantIntCount( realObject ); }
		}

		public unsafe int FragmentProgramConstantBoolCount
		{
			get { return unmanaged_GetFragmentProgramConstantBoolCount( realObject ); }
		}

		public unsafe int NumMultiRenderTargets
		{
			get { return unmanaged_GetNumMultiRenderTargets( realObject ); }
		}

		public unsafe float MaxPointSize
		{
			get { return unmanaged_GetMaxPointSize( realObject ); }
		}

		public unsafe int MaxVertexProgramInstructions
		{
			// Reads a 32-bit integer at byte offset 96 of the native object without using an
			// unmanaged getter, so this value depends on the native structure's exact layout.
			get { return *(int*)( (byte*)realObject + 96 ); }
		}

		public unsafe int MaxFragmentProgramInstructions
		{
			// Reads the 32-bit integer at byte offset 100, directly after the vertex-program
			// instruction count read by the property above.
			get { return *(int*)( (byte*)realObject + 100 ); }
		}
	}
}
