/*
 * Drives .NET MAUI Shell navigation and tears down pages that leave the navigation stack by
 * calling Destroy on each page and binding context that implements IDestructible. The navigating
 * methods snapshot the non-null navigation stack and work out which pages the route will pop. They
 * then navigate through Shell.Current.GoToAsync on the main thread, and only afterwards destroy
 * the marked pages, sparing whichever page ends up current. The UseNavWorkaround flag in the
 * downstream API configuration decides whether absolute "//" routes use native Shell absolute
 * navigation or a chain of "../" pops. It also decides how the root page is identified.
 * PerformAbsoluteNavigation instead swaps in a whole new shell.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using FenvoVex.Common.Util;
using FenvoVex.MsalClient;
using FenvoVex.Services.Interfaces;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;

namespace FenvoVex.Services
{
    public class NavigationService : INavigationService
    {
        private static readonly char[] _pathDelimiter = new[] { '/' };

        /// <summary>
        /// Shell's absolute-route prefix; in workaround mode NavigateAsync rewrites routes that
        /// start with it into relative pops.
        /// </summary>
        internal const string PopToRootRelativePath = "//";
        /// <summary>
        /// One backward step in a Shell route; in workaround mode it is appended once for each page
        /// to pop.
        /// </summary>
        internal const string RemovePageRelativePath = "../";

        /// <summary>
        /// NavigateAsync swaps each "../" for this, so every backward step becomes a
        /// RemovePageSegment entry that can be counted.
        /// </summary>
        internal const string RemovePageInstruction = "__RemovePage/";
        internal const string RemovePageSegment = "__RemovePage";

        /// <summary>
        /// Splits on '/', drops empty entries and unescapes each part, so
        /// "__RemovePage/__RemovePage/Edit%20Item" yields __RemovePage, __RemovePage, "Edit Item"
        /// in order; a path made only of slashes yields an empty queue.
        /// </summary>
        public static Queue<string> GetUriSegments(string path)
        {
            Queue<string> segments = new Queue<string>();

            var split = path.Split(_pathDelimiter, StringSplitOptions.RemoveEmptyEntries);
            foreach (var item in split)
            {
                segments.Enqueue(Uri.UnescapeDataString(item));
            }

            return segments;
        }

        /// <summary>
        /// Discards all navigation by installing a fresh shell as MainPage, then destroys the old
        /// stack's pages and the old shell content root; any exception is logged, not rethrown.
        /// </summary>
        public async Task PerformAbsoluteNavigation()
        {
            try
            {
                List<Page> pagesToRemove = new List<Page>();
                Page page = Shell.Current.CurrentPage;
                // Read before MainPage is replaced, so the snapshot holds the pages of the shell
                // being discarded.
                var stack = Shell.Current.CurrentPage.Navigation.NavigationStack.Where(x => x is not null).ToList();
                // If any level of the item chain is null, the cast yields null and reading Page
                // throws, so the catch logs it before MainPage has been touched.
                Page shellRoot = ((IShellContentController)Shell.Current.CurrentItem?.CurrentItem?.CurrentItem).Page;
                if (stack.Count != 0)
                {
                    // Reversed so the top page comes first; taking Count entries keeps every page.
                    stack.Reverse();
                    int countPagesToRemove = stack.Count;
                    pagesToRemove = stack.Take(countPagesToRemove).ToList();
                }
                if (PublicClientSingleton.Instance.DownstreamApiHelper.DownstreamApiConfig.UseNavWorkaround)
                {
                    Application.Current.MainPage = new AppShellNavWorkaround();
                }
                else
                {
                    Application.Current.MainPage = new AppShell();
                }

                // Teardown runs only after the new shell is installed; each page and its binding
                // context are checked separately.
                foreach (Page pageItem in pagesToRemove)
                {
                    if (pageItem is IDestructible)
                        ((IDestructible)pageItem).Destroy();

                    if (pageItem.BindingContext is IDestructible)
                        ((IDestructible)pageItem.BindingContext).Destroy();
                }

                if (shellRoot is IDestructible)
                    ((IDestructible)shellRoot).Destroy();
                // shellRoot can be null here, hence the null-conditional check before its binding
                // context is tested.
                if (shellRoot?.BindingContext is IDestructible)
                    ((IDestructible)shellRoot.BindingContext).Destroy();

                await Task.FromResult(true);

            }
            catch (Exception ex)
            {
                Logger.LogException(ex, this);
            }
        }

        /// <summary>
        /// Returns the root page's type name: in workaround mode the bottom entry of the non-null
        /// stack, otherwise the current ShellContent's page; an empty stack or any exception gives
        /// an empty string.
        /// </summary>
        public string GetCurrentShellRoot()
        {
            try
            {
                if (PublicClientSingleton.Instance.DownstreamApiHelper.DownstreamApiConfig.UseNavWorkaround)
                {
                    Page page = Shell.Current.CurrentPage;
                    var stack = page.Navigation.NavigationStack.Where(x => x is not null).ToList();
                    if (stack is not null && stack.Any())
                    {
                        return stack[0].GetType().Name;
                    }
                    else
                    {
                        return string.Empty;
                    }
                }
                else
                {
                    Page shellRoot = ((IShellContentController)Shell.Current.CurrentItem?.CurrentItem?.CurrentItem).Page;
                    return shellRoot.GetType().Name;
                }
            }
            catch (Exception ex)
            {
                System.Console.Write(ex.Message);
                return string.Empty;
            }
        }

        /// <summary>
        /// Finds the root the same way as GetCurrentShellRoot and routes to it as "//TypeName", so
        /// NavigateAsync destroys the popped pages; an empty stack in workaround mode falls back to
        /// rebuilding the shell.
        /// </summary>
        public async Task GoBackToRootAsync(Dictionary<string, object> parameters = null)
        {
            try
            {
                if (PublicClientSingleton.Instance.DownstreamApiHelper.DownstreamApiConfig.UseNavWorkaround)
                {
                    Page page = Shell.Current.CurrentPage;
                    var stack = page.Navigation.NavigationStack.Where(x => x is not null).ToList();
                    if (stack is not null && stack.Any())
                    {
                        // The type name serves as the route segment, e.g. a root of type MainPage
                        // gives "//MainPage".
                        await NavigateAsync($"{PopToRootRelativePath}{stack[0].GetType().Name}", parameters);
                    }
                    else
                    {
                        await PerformAbsoluteNavigation();
                    }
                }
                else
                {
                    Page shellRoot = ((IShellContentController)Shell.Current.CurrentItem?.CurrentItem?.CurrentItem).Page;
                    var type =shellRoot.GetType().Name;
                    await NavigateAsync($"{PopToRootRelativePath}{shellRoot.GetType().Name}", parameters);
                }

            }
            catch (Exception ex)
            {
                System.Console.Write(ex.Message);
            }
        }
        /// <summary>
        /// Marks the pages the route will pop, navigates, then destroys the marked pages; errors
        /// are only written to the console, and if GoToAsync throws nothing is destroyed.
        /// </summary>
        public async Task NavigateAsync(string path, Dictionary<string, object> parameters = null, bool animate = true)
        {
            try
            {
                List<Page> pagesToRemove = new List<Page>();
                Page page = Shell.Current.CurrentPage;
                var stack = page.Navigation.NavigationStack.Where(x => x is not null).ToList();
                if (path.StartsWith(PopToRootRelativePath))
                {
                    // Absolute routes are never animated, whatever the caller passed.
                    animate = false;
                    if (PublicClientSingleton.Instance.DownstreamApiHelper.DownstreamApiConfig.UseNavWorkaround)
                    {
                        // Example: stack HomePage, ListPage, DetailPage and path "//HomePage"
                        // match on the bottom page, so the path becomes "../../" and the top two
                        // pages are marked; "//LoginPage" becomes "../../../LoginPage" and all
                        // three are marked.
                        StringBuilder newPath = new StringBuilder();
                        var items = path.Replace("//", "").Split("/");
                        string firstItemInPath = items[0];
                        if (stack.Count > 0)
                        {
                            string firstPage = stack[0].GetType().Name;
                            stack.Reverse();
                            int countPagesToRemove = 0;
                            // Only the first route segment is compared, and on a match nothing
                            // after it is appended; with a single page the else branch runs even
                            // on a match, giving "../HomePage".
                            if (firstPage.Equals(firstItemInPath) && stack.Count != 1)
                            {
                                countPagesToRemove = stack.Count - 1;
                                for (int x = 1; x < stack.Count; x++)
                                {
                                    newPath.Append(RemovePageRelativePath);
                                }
                            }
                            else
                            {
                                countPagesToRemove = stack.Count;
                                for (int x = 0; x < stack.Count; x++)
                                {
                                    newPath.Append(RemovePageRelativePath);
                                }
                                newPath.Append(path.Replace("//", ""));
                            }
                            pagesToRemove = stack.Take(countPagesToRemove).ToList();
                        }
                        else
                        {
                            // With an empty stack the route is sent relative, with "//" stripped,
                            // and nothing is marked.
                            newPath.Append(path.Replace("//", ""));
                        }
                        path = newPath.ToString();
                    }
                    else
                    {
                        // Native absolute navigation keeps the path unchanged and marks the whole
                        // stack, or just the current page when the stack is empty; the later check
                        // spares whichever page stays current.
                        if (stack.Count == 0)
                        {
                            stack.Add(page);
                        }

                        if (stack.Count != 0)
                        {
                            stack.Reverse();
                            int countPagesToRemove = stack.Count;
                            pagesToRemove = stack.Take(countPagesToRemove).ToList();
                        }
                    }

                }
                else
                {
                    // Example: "../../EditPage" becomes "__RemovePage/__RemovePage/EditPage",
                    // giving two RemovePageSegment entries, so the top two pages are marked. The
                    // untouched original path is what gets navigated.
                    var pathToProcess = path;
                    if (path.StartsWith(RemovePageRelativePath))
                        pathToProcess = pathToProcess.Replace(RemovePageRelativePath, RemovePageInstruction);

                    var navigationSegments = GetUriSegments(pathToProcess);
                    if (navigationSegments.Count > 0)
                    {
                        if (stack.Count != 0)
                        {
                            stack.Reverse();
                            int countPagesToRemove = navigationSegments.Count(x => x == RemovePageSegment);
                            pagesToRemove = stack.Take(countPagesToRemove).ToList();
                        }
                    }
                    else
                    {
                        // An empty or all-slash path navigates nothing.
                        return;
                    }
                }

                // Both branches wait 50 ms and call GoToAsync on the main thread; they differ only
                // in whether the parameters overload is used.
                if(parameters != null)
                {
                    await Task.Delay(50);
                    await MainThread.InvokeOnMainThreadAsync(async () =>
                    {
                        await Shell.Current.GoToAsync(path, animate, parameters);
                    });
                }
                else
                {
                    await Task.Delay(50);
                    await MainThread.InvokeOnMainThreadAsync(async () =>
                    {
                        await Shell.Current.GoToAsync(path, animate);
                    });
                }
                


                // Runs after navigation completes; a marked page that is still current is left
                // alive.
                foreach (Page pageItem in pagesToRemove)
                {
                    if (pageItem != Shell.Current.CurrentPage)
                    {
                        if (pageItem is IDestructible)
                            ((IDestructible)pageItem).Destroy();

                        if (pageItem.BindingContext is IDestructible)
                            ((IDestructible)pageItem.BindingContext).Destroy();
                    }
                }
            }
            catch (Exception ex)
            {
                System.Console.Write(ex.Message);
            }
        }

        /// <summary>
        /// Pops one page with ".." and destroys the previously current page and its binding context
        /// only if a different page is current afterwards.
        /// </summary>
        public async Task GoBackAsync(Dictionary<string, object> parameters = null)
        {
            try
            {
                Page page = Shell.Current.CurrentPage;
                if(parameters != null)
                {
                    await Task.Delay(50);
                    await MainThread.InvokeOnMainThreadAsync(async () =>
                    {
                        await Shell.Current.GoToAsync($"..", parameters);
                    });
                }
                else
                {
                    await Task.Delay(50);
                    await MainThread.InvokeOnMainThreadAsync(async () =>
                    {
                        await Shell.Current.GoToAsync($"..");
                    });
                }

                if (page != Shell.Current.CurrentPage)
                {
                    if (page is IDestructible)
                        ((IDestructible)page).Destroy();

                    if (page.BindingContext is IDestructible)
                        ((IDestructible)page.BindingContext).Destroy();
                }
            }
            catch (Exception ex)
            {
                System.Console.Write(ex.Message);
            }
        }
    }
}
