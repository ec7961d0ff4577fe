/*
 * A callback type that takes one float, delta, and returns nothing.
 */
namespace Engine
{
	public delegate void TickDelegate( float delta );
}
