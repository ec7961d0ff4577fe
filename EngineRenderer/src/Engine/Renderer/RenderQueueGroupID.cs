/*
 * Group IDs ordered from Background 0 to Overlay 100; the fives, such as SkiesEarly 5 and
 * WorldGeometry2 75, sit between the numbered queues.
 */
namespace Engine.Renderer
{
    public enum RenderQueueGroupID
    {
        Background = 0,
        SkiesEarly = 5,
        Queue1 = 10,
        Queue2 = 20,
        WorldGeometry1 = 25,
        Queue3 = 30,
        Queue4 = 40,
        Main = 50,
        Queue6 = 60,
        Queue7 = 70,
        WorldGeometry2 = 75,
        Queue8 = 80,
        Queue9 = 90,
        SkiesLate = 95,
        Overlay = 100
    }
}
