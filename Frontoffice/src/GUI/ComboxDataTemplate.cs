/*
 * Renders every item as a TextBlock bound to its Label, and toggles the Empty style class through
 * the Equal converter applied to Value with parameter 0.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using AvaloniaTools.Converters;
using System;

namespace Frontoffice.GUI
{

  public class ComboxDataTemplate : IDataTemplate
  {

    public Control? Build(Object? Data)
    {
      TextBlock Block = new TextBlock();
      Block.Bind(TextBlock.TextProperty, new Binding
      {
        Path = "Label"
      });
      Block.BindClass("Empty", new Binding
      {
        Path = "Value",
        Converter = new Equal(),
        ConverterParameter = 0
      }, null);
      return Block;
    }

    public Boolean Match(Object? Data)
    {
      // Accepting all data lets this template apply to any item it is given.
      return true;
    }

  }

}
