using System;
using System.Collections;
using System.Collections.Generic;
using System.Resources;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Styling;

namespace Frontoffice.GUI.Theme;

/// <summary>
/// Lookups here always report the key as absent, so no resource is ever served from this
/// dictionary. (Avalonia 11's resource interfaces cannot be implemented outside Avalonia, and
/// nothing uses this type, so it is a plain dictionary.)
/// </summary>
public class ThemeResources: AvaloniaDictionary<object, object>
{
    public   ThemeResources()
    {
        // Every add, remove or replace writes to the console.
        CollectionChanged += (Sender, Args) =>
                             {
                                 Console.WriteLine("ER");
                             };
    }
    public bool TryGetResource(object key, out object? value)
    {
        value = 1;
        
        return false;
    }

    public bool                             HasResources       { get; }
    public void                             AddOwner(IResourceHost owner)    {}
    public void                             RemoveOwner(IResourceHost owner) {}
    public IResourceHost?                   Owner              { get; }
    public IList<IResourceProvider>?        MergedDictionaries { get; }

    public event EventHandler? OwnerChanged;
}
