/*
 * Declares a Label subclass that adds no members or behavior of its own.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;

namespace FenvoVex.Controls;

public  class StaticLabel : Label
{

}
