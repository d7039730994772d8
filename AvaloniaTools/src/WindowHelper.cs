/*
 * A Window base class that builds windows from XAML read at runtime and tracks modal dialogs as a
 * parent-child chain. XAML files are sought first in a XAML folder under the user's application
 * data, named after the app domain, then in a XAML folder under the working directory, falling
 * back to the compiled type. ShowDialog links parent and child and tags the parent with an
 * "OpenedModal" style class while the dialog is open.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;

namespace AvaloniaTools
{
    public class WindowHelper : Window
    {
        /// <summary>
        /// ShowDialog sets this on the dialog and never clears it; the parent's ChildWindow is
        /// reset to null when the dialog closes.
        /// </summary>
        private WindowHelper ParentWindow;
        private WindowHelper ChildWindow;

        static WindowHelper()
        {
            // The runtime XAML loader resolves types only from assemblies already loaded, and
            // Avalonia.Markup (bindings) is not loaded until something uses it.
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Avalonia.Data.MultiBinding).TypeHandle);
        }

        public WindowHelper()
        {
            this.KeyDown += this.DisableKeyBoardClose;
        }

        /// <summary>
        /// Marks Alt+F4 and Meta+W key-downs as handled, so later handlers of this KeyDown see them
        /// consumed; other keys pass through untouched.
        /// </summary>
        private void DisableKeyBoardClose(object Sender, KeyEventArgs Args)
        {
            if (Args.Key == Key.F4 && (Args.KeyModifiers & KeyModifiers.Alt) != 0)
            {
                Args.Handled = true;
            }
            
            if (Args.Key == Key.W && (Args.KeyModifiers & KeyModifiers.Meta) != 0)
            {
                Args.Handled = true;
            }
        }

        /// <summary>
        /// The type's simple name picks the file, so a MainWindow type looks for MainWindow.xaml;
        /// with no file the type is created through its parameterless constructor.
        /// </summary>
        public static T CreateWindow<T>()
        {
            Type TargetType = typeof(T);
            
            string? FilePath = FetchPathToLocalXamlFile(TargetType.Name);
            if (FilePath != null)
            {
                return CreateWindow<T>(File.ReadAllText(FilePath));
            }

            return (T)Activator.CreateInstance(TargetType);
        }

        public static T CreateWindow<T>(string Xaml)
        {
            // References are resolved against the application-data XAML folder even when the XAML
            // text came from the working-directory fallback.
            return CreateWindow<T>(Xaml, GetXamlFolder());
        }

        public static T CreateWindow<T>(string Xaml, string BaseFolder)
        {
            try
            {
                Xaml = Regex.Replace(Xaml, @"file://[A-Za-z0-9._-]+", Match =>
                {
                    string Path = BaseFolder + '/' + Match.Value.Substring(7);
                    if (File.Exists(Path))
                    {
                        return "file://" + Path;
                    }
                    else
                    {
                        return "";
                    }
                });

                return AvaloniaRuntimeXamlLoader.Parse<T>(Xaml);
            }
            catch (Exception e)
            {
                // A failed parse is only written to the console; the caller still gets a window,
                // built by T's parameterless constructor without the XAML.
                Console.WriteLine(e.Message);
            }

            return (T)Activator.CreateInstance(typeof(T));
        }

        public static void LoadLocalStyles()
        {
            string? FilePath = FetchPathToLocalXamlFile("Styles");

            if (FilePath != null)
            {
                // The parsed Styles are appended to the application's styles; nothing happens when
                // no Styles.xaml is found.
                Avalonia.Application.Current.Styles.Add(AvaloniaRuntimeXamlLoader.Parse<Avalonia.Styling.Styles>(File.ReadAllText(FilePath)));
            }
        }

        public static void ExtractXamlPackage(ZipArchive XamlPackage)
        {
            // The whole folder is deleted and recreated, so files from an earlier package that the
            // new one lacks do not survive; extraction overwrites existing entries.
            string XamlFolder = GetXamlFolder();
            if (Directory.Exists(XamlFolder))
            {
                Directory.Delete(XamlFolder, true);
            }

            Directory.CreateDirectory(XamlFolder);
            XamlPackage.ExtractToDirectory(XamlFolder, true);
        }

        private static string? FetchPathToLocalXamlFile(string XamlFile)
        {
            string Path = System.IO.Path.Combine(GetXamlFolder(), XamlFile + ".xaml");
            if (File.Exists(Path))
            {
                return Path;
            }
            
            Path = System.IO.Path.Combine(System.IO.Path.Combine(Directory.GetCurrentDirectory(), "XAML"), XamlFile + ".xaml");
            if (File.Exists(Path))
            {
                return Path;
            }

            return null;
        }

        private static string GetXamlFolder()
        {
            return Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), AppDomain.CurrentDomain.FriendlyName), "XAML");
        }

        /// <summary>
        /// Show this window as a modal dialog over the parent window
        /// </summary>
        /// <param name="Parent">Parent Window</param>
        public async Task ShowDialog(WindowHelper Parent)
        {
            ParentWindow = Parent;
            Parent.ChildWindow = this;

            // Invoke tags the parent on the UI thread before the dialog opens. The direct path
            // needs both the UI thread and a visible parent; otherwise the show is marshalled to
            // the UI thread, polling every 100 ms until the parent is visible.
            Dispatcher.UIThread.Invoke(() => Parent.Classes.Add("OpenedModal"));
            if (Dispatcher.UIThread.CheckAccess() && Parent.IsVisible)
            {
                await base.ShowDialog(Parent);
                Parent.Classes.Remove("OpenedModal");
                Parent.ChildWindow = null;
            }
            else
            {
                await Dispatcher.UIThread.InvokeAsync(async () =>
                {
                    while (!Parent.IsVisible)
                    {
                        // Waits without blocking the UI thread, so the parent can be shown.
                        await Task.Delay(100);
                    }
                    
                    await base.ShowDialog(Parent);
                    Parent.Classes.Remove("OpenedModal");
                    Parent.ChildWindow = null;
                });
            }
        }
        
        /// <summary>
        /// Return value from show dialog
        /// </summary>
        /// <param name="Parent">Parent Window</param>
        /// <typeparam name="T">Type of return value</typeparam>
        public async Task<T> ShowDialog<T>(WindowHelper Parent)
        {
            ParentWindow = Parent;
            Parent.ChildWindow = this;

            Dispatcher.UIThread.Invoke(() => Parent.Classes.Add("OpenedModal"));
            if (Dispatcher.UIThread.CheckAccess() && Parent.IsVisible)
            {
                T Result = await base.ShowDialog<T>(Parent);
                Parent.Classes.Remove("OpenedModal");
                Parent.ChildWindow = null;

                return Result;
            }
            else
            {
                return await Dispatcher.UIThread.InvokeAsync(async () =>
                {
                    while (!Parent.IsVisible)
                    {
                        await Task.Delay(100);
                    }
                    
                    T Result = await base.ShowDialog<T>(Parent);
                    Parent.Classes.Remove("OpenedModal");
                    Parent.ChildWindow = null;
                    
                    return Result;
                });
            }
        }

        public WindowHelper GetChildWindow()
        {
            return ChildWindow;
        }

        public WindowHelper GetParentWindow()
        {
            return ParentWindow;
        }

        /// <summary>
        /// Follows ChildWindow links to the innermost open dialog, returning this window when none
        /// is open.
        /// </summary>
        public WindowHelper GetTopMostWindow()
        {
            WindowHelper Child = this;
            while (Child.GetChildWindow() != null)
            {
                Child = Child.GetChildWindow();
            }

            return Child;
        }

        /// <summary>
        /// Checks this window and then each descendant dialog for an exact type match, so
        /// subclasses of T are not found; returns null when none matches.
        /// </summary>
        public WindowHelper GetTopMostWindow<T>()
        {
            WindowHelper Child = this;
            if (Child != null && Child.GetType() == typeof(T))
            {
                return Child;
            }
            
            while (Child != null)
            {
                Child = Child.GetChildWindow();
                if (Child != null && Child.GetType() == typeof(T))
                {
                    return Child;
                }
            }

            return null;
        }

        /// <summary>
        /// Follows ParentWindow links to the window that started the dialog chain.
        /// </summary>
        public WindowHelper GetBottomMostWindow()
        {
            WindowHelper Parent = this;
            while (Parent.GetParentWindow() != null)
            {
                Parent = Parent.GetParentWindow();
            }

            return Parent;
        }
        
        /// <summary>
        /// Unlike GetTopMostWindow&lt;T&gt;, the search starts at the parent, so this window is
        /// never returned even when its type is T; null when no ancestor matches.
        /// </summary>
        public WindowHelper GetBottomMostWindow<T>()
        {
            WindowHelper Parent = GetParentWindow();
            if (Parent != null && Parent.GetType() == typeof(T))
            {
                return Parent;
            }
            
            while (Parent != null)
            {
                Parent = Parent.GetParentWindow();
                if (Parent != null && Parent.GetType() == typeof(T))
                {
                    return Parent;
                }
            }

            return null;
        }

        public void DefaultKeyPressEvent(object Sender, KeyEventArgs Args)
        {
            // Escape closes the window and leaves the event handled; for any other key Handled
            // ends false so other handlers still see it.
            Args.Handled = true;
            if (Args.Key == Key.Escape)
            {
                this.Close();
                return;
            }

            Args.Handled = false;
        }

        /// <summary>
        /// A name not found in the window's name scope yields a new detached T from its
        /// parameterless constructor instead of null.
        /// </summary>
        public T FindElement<T>(string Name) where T : class
        {
            T Element = this.Find<T>(Name);
            if (Element != null)
            {
                return Element;
            }

            return (T)Activator.CreateInstance(typeof(T));
        }

        /// <summary>
        /// Copies the parent's size and position, so it needs ParentWindow, which ShowDialog sets.
        /// </summary>
        public void ResizeToParentSize(object Sender, EventArgs Args)
        {
            Width = ParentWindow.Width;
            Height = ParentWindow.Height;
            Position = ParentWindow.Position;
        }

        /// <summary>
        /// After matching the parent, a keyboard placed directly as Content gets a MinHeight equal
        /// to the window's height.
        /// </summary>
        public void HandleOnScreenKeyboardInitialization(object Sender, EventArgs Args)
        {
            this.ResizeToParentSize(Sender, Args);

            OnScreenKeyBoard OnScreenKeyBoard = this.Content as OnScreenKeyBoard;
            if (OnScreenKeyBoard != null)
            {
                OnScreenKeyBoard.MinHeight = Height;
            }
        }
    }
}
