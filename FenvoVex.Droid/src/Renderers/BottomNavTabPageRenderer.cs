/*
 * Customises the Android rendering of a tabbed page whose tab bar is a BottomNavigationView, found
 * by walking the renderer's view tree. OnElementChanged caches that bar in bNav and hooks a
 * reselect handler that pops the current navigation stack to its root; Dispose unhooks it.
 * OnLayout switches the bar to always show item labels, once, on the first layout that finds it.
 * OnElementPropertyChanged reacts to the page's unread flag by rebuilding one tab's layered icon
 * and passing the flag to its badge layer. Exceptions are logged or written to the console rather
 * than thrown.
 */
using Android.Support.Design.Widget;
using Android.Content;
using Xamarin.Forms.Platform.Android.AppCompat;
using Xamarin.Forms.Platform.Android;
using View = Android.Views.View;
using Xamarin.Forms;
using System.Linq;
using FenvoVex.Controls;
using System.Collections.Generic;
using System.ComponentModel;
using FenvoVex.Droid.Renderers.Utils;
using Android.Graphics.Drawables;
using FenvoVex.Common.Utils;
using System;

namespace FenvoVex.Droid.Renderers
{
    public class BottomNavTabPageRenderer : TabbedPageRenderer
    {
        /// <summary>
        /// Cached bar from OnElementChanged. It stays null if no bar was found, and then both event
        /// wiring and badge updates are skipped.
        /// </summary>
        BottomNavigationView bNav;
        /// <summary>
        /// Becomes true once labels have been set, so later layout passes skip the tree walk.
        /// </summary>
        bool _isShiftModeSet;
        bool _disposed;

        protected override void OnElementChanged(ElementChangedEventArgs<TabbedPage> e)
        {
            // The base call comes first so the native child views exist before the search below.
            base.OnElementChanged(e);

            // search childs for the Bottom Navigation.
            try
            {
                if (e.NewElement != null)
                {
                    // SingleOrDefault throws if the tree holds more than one BottomNavigationView;
                    // the catch logs it and bNav keeps its earlier value. If there is none, the
                    // pattern fails and bNav is unchanged.
                    if (GetAllChildViews(ViewGroup).
                        SingleOrDefault(x => x is BottomNavigationView) as BottomNavigationView is BottomNavigationView navSearch)
                    {
                        bNav = navSearch;
                    }
                }

                // Removing the handler before adding it again means a reused bar does not get a
                // second subscription when the element changes.
                if (e.OldElement != null && bNav != null)
                {
                    bNav.NavigationItemReselected -= BottomNavigation_NavigationItemReselected;
                }

                if (e.NewElement != null && bNav != null)
                {
                    bNav.NavigationItemReselected += BottomNavigation_NavigationItemReselected;
                }
            }
            catch (Exception err)
            {
                Logger.LogException(err, "OnElementChanged", "BottomTabRenderer");
            }
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (_disposed)
                {
                    return;
                }

                // The handler is only unhooked on the managed disposing path.
                if (disposing)
                {
                    if (bNav != null) bNav.NavigationItemReselected -= BottomNavigation_NavigationItemReselected;
                }

                _disposed = true;
                base.Dispose(disposing);
            }
            catch 
            {
                // dispose, swallow on purpose
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            // The work is queued on the UI thread because it changes menu icons, and the property
            // name is checked inside the queued action.
            Device.BeginInvokeOnMainThread(() =>
            {
                if (e.PropertyName == BottomTabbedPage.HasUnreadNotificationsProperty.PropertyName)
                {
                    try
                    {
                        if (Element != null)
                        {
                            // If Element is not a BottomTabbedPage, this cast throws and the catch
                            // below logs it.
                            BottomTabbedPage tabbedPage = (BottomTabbedPage)Element;

                            if (tabbedPage != null && bNav != null)
                            {
                                // An index outside the menu's item range throws here and is
                                // logged.
                                var menuItem = bNav.Menu.GetItem(tabbedPage.TabIndexForNotificationIcon);
                                // The icon is first reset to the drawable resource named
                                // "notificationLayer", looked up by name, and is then read back as
                                // a LayerDrawable.
                                menuItem.SetIcon(ResourceManagerEx.IdFromTitle("notificationLayer", Xamarin.Forms.Platform.Android.ResourceManager.DrawableClass));
                                LayerDrawable icon = (LayerDrawable)menuItem.Icon;

                                BadgeDrawable badge;
                                // An existing badge layer is reused when it is already a
                                // BadgeDrawable; otherwise a new one is created with
                                // MainActivity.Instance as its context.
                                Drawable reuse = icon.FindDrawableByLayerId(Resource.Id.ic_badge);
                                if (reuse != null && reuse is BadgeDrawable)
                                {
                                    badge = (BadgeDrawable)reuse;
                                }
                                else
                                {
                                    badge = new BadgeDrawable(MainActivity.Instance);
                                }

                                badge.SetVisible(tabbedPage.HasUnreadNotifications);
                                // Mutate gives this drawable its own state, so swapping a layer
                                // does not alter other drawables loaded from the same resource.
                                icon.Mutate();
                                icon.SetDrawableByLayerId(Resource.Id.ic_badge, badge);
                                // The icon is set again so the menu item picks up the changed
                                // layer, and Invalidate then requests a redraw.
                                menuItem.SetIcon(icon);

                                Invalidate();
                            }
                        }
                    }
                    catch (Exception err)
                    {
					Logger.LogException(err, "SetBadgeOnAndroidBottomBar", "BottomTabRenderer");
                    }
                }
            });
        }


        public BottomNavTabPageRenderer(Context context) : base(context)
        {
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            base.OnLayout(changed, l, t, r, b);
            try
            {
                // The walk repeats on every layout until a bar is found, because the flag is set
                // only after a successful match.
                if (!_isShiftModeSet)
                {
                    // Set 'ShiftMode' to false
                    if (GetAllChildViews(ViewGroup).SingleOrDefault(x => x is BottomNavigationView) as BottomNavigationView is BottomNavigationView navSearch)
                    {
                        // Labeled keeps a text label visible under every item, whatever the item
                        // count.
                        navSearch.LabelVisibilityMode = LabelVisibilityMode.LabelVisibilityLabeled;
                        _isShiftModeSet = true;
                    }
                }
            }
            catch (System.Exception exc)
            {
                System.Console.WriteLine($"Error setting ShiftMode: {exc}");
            }
        }

        private void BottomNavigation_NavigationItemReselected(object sender, BottomNavigationView.NavigationItemReselectedEventArgs e)
        {
            try
            {
                // Items with any other ID are ignored.
                if (e.Item.ItemId == 0) // overview page
                {
                    if (((TabbedPage)Element)?.CurrentPage is NavigationPage)
                    {
                        // The pop happens only when more than one page is on the stack.
                        // PopToRootAsync is not awaited, so exceptions from that task do not reach
                        // this catch.
                        if (((TabbedPage)Element)?.CurrentPage?.Navigation?.NavigationStack?.Count > 1)
                        {
                            ((TabbedPage)Element).CurrentPage.Navigation.PopToRootAsync();
                        }
                    }
                }
            }
            catch (Exception err)
            {
                Logger.LogException(err, "BottomNavigation_NavigationItemReelected", "BottomTabRenderer");
            }
        }

        /// <summary>
        /// Collects every descendant of view, but not view itself, in depth-first order. A
        /// non-group returns a list holding only itself, so each leaf child is added twice, once as
        /// a child and once by the recursion; Distinct removes the copy. For example, group G with
        /// a leaf A and a group B holding leaf C builds [A, A, B, C], which Distinct turns into [A,
        /// B, C].
        /// </summary>
        private List<View> GetAllChildViews(View view)
        {
            if (!(view is Android.Views.ViewGroup aGroup))
                return new List<View>() { view };

            var result = new List<View>();
            for (var i = 0; i < aGroup.ChildCount; i++)
            {
                var child = aGroup.GetChildAt(i);

                var childList = new List<View>() { child };
                childList.AddRange(GetAllChildViews(child));
                result.AddRange(childList);
            }

            return result.Distinct().ToList();
        }
    }
}
