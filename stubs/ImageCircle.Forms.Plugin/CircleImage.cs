// Stand-in for ImageCircle.Forms.Plugin: the round image of the side menu and the login page,
// drawn here as a plain Image.
using Xamarin.Forms;

namespace ImageCircle.Forms.Plugin.Abstractions
{
    public class CircleImage : Image
    {
    }
}
