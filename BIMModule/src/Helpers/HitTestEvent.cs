/*
 * The two kinds of hit-test trigger: mouse input or a left click.
 */
namespace BIMModule.Helpers
{
    public enum HitTestEvent
    {
        Mouse, LeftClick
    }
}
