/*
 * On-screen keyboard text box adding a public ExecutedLookup flag, initially false.
 */
using AvaloniaTools;
using System;

namespace Frontoffice.GUI
{

  public class RelationTextBox : OnScreenKeyBoardTextBox
  {

    public Boolean ExecutedLookup = false;

  }

}
