/*
 * Entry subclass that adds no members and behaves like a plain Entry.
 */
using Microsoft.Maui.Controls;

namespace Monitor_Mobile;

public class customEntry : Entry
{
    public customEntry()
    {
    }
}
