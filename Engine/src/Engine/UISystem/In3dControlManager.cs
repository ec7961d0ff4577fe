/*
 * A ControlManager placed in the 3D world. Callers set its position, rotation, scale and velocity.
 * Each UI render records the renderer's time, so IsRenderedAtLastFrame can tell whether the
 * manager was drawn recently. Sounds play as 3D sounds at the manager's position and velocity.
 */
using Engine.MathEx;
using Engine.Renderer;
using Engine.SoundSystem;

namespace Engine.UISystem
{
	/// <summary>
	/// The control manager in 3d.
	/// </summary>
	public class In3dControlManager : ControlManager
	{
		Vec3 position3d;
		Quat rotation3d;
		Vec3 scale3d;
		Vec3 velocity3d;
		/// <summary>
		/// Set from RendererWorld.LastRenderTime in OnRenderUI and compared in
		/// IsRenderedAtLastFrame.
		/// </summary>
		float lastRenderTime;

		static In3dControlManager()
		{
		}

		public Vec3 Position3D
		{
			get { return position3d; }
			set { position3d = value; }
		}


		public Quat Rotation3D
		{
			get { return rotation3d; }
			set { rotation3d = value; }
		}


		public Vec3 Scale3D
		{
			get { return scale3d; }
			set { scale3d = value; }
		}


		public Vec3 Velocity3D
		{
			get { return velocity3d; }
			set { velocity3d = value; }
		}

		public bool IsRenderedAtLastFrame()
		{
			// Either the last or the one-before render time counts, so a manager drawn in the
			// previous frame is still reported as rendered.
			if( lastRenderTime == RendererWorld.Instance.LastRenderTime )
				return true;
			return lastRenderTime == RendererWorld.Instance.LastButOneRenderTime;
		}

		protected override void OnRenderUI( GuiRenderer renderer )
		{
			base.OnRenderUI( renderer );

			lastRenderTime = RendererWorld.Instance.LastRenderTime;
		}

		public override void PlaySound( string name )
		{
			if( string.IsNullOrEmpty( name ) )
				return;

			Sound sound = SoundWorld.Instance.SoundCreate( name, SoundMode.Mode3D );
			if( sound == null )
				return;

			VirtualChannel c = SoundWorld.Instance.SoundPlay( sound,
				EngineApp.Instance.DefaultSoundChannelGroup, .5f, true );
			// Position and velocity are put on the channel before Pause is cleared. A null channel
			// or a failed SoundCreate skips the sound silently.
			if( c != null )
			{
				c.Position = Position3D;
				c.Velocity = Velocity3D;
				c.Pause = false;
			}
		}

		public override string ToString()
		{
			return StringHelpers.DecodeBase64Unicode( "SQBuADMAZABDAG8AbgB0AHIAbwBsAE0AYQBuAGEAZwBlAHIA" );
		}
	}
}
