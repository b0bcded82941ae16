/*
 * Declares a layout choice for HTML output whose only value is Vertical.
 */
namespace Common.Support
{
    public enum HTMLLayout
    {
        Vertical
    }
}
