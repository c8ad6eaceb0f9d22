/*
 * Declares two routing effects, one for safe-area padding and one for bottom-only padding, each
 * paired with a platform effect whose attach and detach hooks are empty, so applying either effect
 * changes nothing here.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Platform;

namespace FenvoVex.Common.Effects
{
    public class SafeAreaPaddingEffect : RoutingEffect
    {
        public SafeAreaPaddingEffect()
        {
        }
    }

    public class SafeAreaPaddingPlatformEffect : PlatformEffect
    {
        protected override void OnAttached()
        {
        }

        protected override void OnDetached()
        {
        }
    }

    public class SafeAreaPaddingBottomEffect : RoutingEffect
    {
        public SafeAreaPaddingBottomEffect()
        {
        }
    }

    public class SafeAreaPaddingBottomPlatformEffect : PlatformEffect
    {
        protected override void OnAttached()
        {
        }

        protected override void OnDetached()
        {
        }
    }
}
