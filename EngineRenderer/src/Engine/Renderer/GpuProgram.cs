namespace Engine.Renderer
{
	/// <summary>
	/// A vertex or fragment program known to the renderer.
	/// </summary>
	public class GpuProgram
	{
		internal unsafe Ogre.GpuProgram* realObject;

		internal unsafe GpuProgram( Ogre.GpuProgram* realObject )
		{
			this.realObject = realObject;
		}

		public unsafe string Name
		{
			get { return new string( realObject->name ); }
		}
	}
}
