// Stands in for the native renderer (Ogre): the dummy movable object's block (228 bytes, box at
// +192, radius at +224) and the billboard particle renderer's native statics.
using System.Runtime.InteropServices;

[StructLayout( LayoutKind.Explicit, Size = 228 )]
internal unsafe partial struct OgreDummyMovableObject
{
	[FieldOffset( 192 )]
	public Ogre.AxisAlignedBox boundingBox;
	[FieldOffset( 224 )]
	public float boundingRadius;
}

namespace Engine.Renderer
{
	unsafe partial class BillboardParticleRenderer
	{
		static unsafe bool BillboardParticleRenderer_getAccurateFacing( Ogre.BillboardParticleRenderer* p ) { return p->accurateFacing; }
		static unsafe void BillboardParticleRenderer_setAccurateFacing( Ogre.BillboardParticleRenderer* p, bool v ) { p->accurateFacing = v; }
		static unsafe Ogre.BillboardType BillboardParticleRenderer_getBillboardType( Ogre.BillboardParticleRenderer* p ) { return p->billboardType; }
		static unsafe void BillboardParticleRenderer_setBillboardType( Ogre.BillboardParticleRenderer* p, Ogre.BillboardType v ) { p->billboardType = v; }
		static unsafe Ogre.BillboardOrigin BillboardParticleRenderer_getBillboardOrigin( Ogre.BillboardParticleRenderer* p ) { return p->billboardOrigin; }
		static unsafe void BillboardParticleRenderer_setBillboardOrigin( Ogre.BillboardParticleRenderer* p, Ogre.BillboardOrigin v ) { p->billboardOrigin = v; }
		static unsafe Ogre.BillboardRotationType BillboardParticleRenderer_getBillboardRotationType( Ogre.BillboardParticleRenderer* p ) { return p->billboardRotationType; }
		static unsafe void BillboardParticleRenderer_setBillboardRotationType( Ogre.BillboardParticleRenderer* p, Ogre.BillboardRotationType v ) { p->billboardRotationType = v; }
		static unsafe Ogre.Vector3* BillboardParticleRenderer_getCommonDirection( Ogre.BillboardParticleRenderer* p ) { return &p->commonDirection; }
		static unsafe Ogre.Vector3* BillboardParticleRenderer_getCommonUpVector( Ogre.BillboardParticleRenderer* p ) { return &p->commonUpVector; }
		static unsafe bool BillboardParticleRenderer_getPointRenderingEnabled( Ogre.BillboardParticleRenderer* p ) { return p->pointRendering; }
		/// <summary>
		/// The flag is stored as given. Ogre's BillboardSet keeps point rendering off when the
		/// render system lacks point sprites.
		/// </summary>
		static unsafe void BillboardParticleRenderer_setPointRenderingEnabled( Ogre.BillboardParticleRenderer* p, bool v ) { p->pointRendering = v; }
	}
}
