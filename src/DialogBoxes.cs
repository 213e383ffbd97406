/*
 * Exposes three native dialog functions from the DialogBoxes library through static methods that
 * take the title before the message.
 */
using System.Runtime.InteropServices;

public static class DialogBoxes {

	[ DllImport( "DialogBoxes" ) ]
	static extern int ShowDialog_INFORMATION( string message, string title );

	[ DllImport( "DialogBoxes" ) ]
	static extern int ShowDialog_ERROR( string message, string title );

    [ DllImport( "DialogBoxes" ) ]
    static extern int ShowDialog_WARNING( string message, string title );
    
    /// <summary>
    /// The argument order is swapped because the native functions take the message first and the
    /// title second; their int result is discarded.
    /// </summary>
    public static void CallErrorBox( string title, string message )
    {
        DialogBoxes.ShowDialog_ERROR( message, title );
    }

    public static void CallWarningBox( string title, string message )
    {
        DialogBoxes.ShowDialog_WARNING( message, title );
    }
	
    public static void CallInfoBox( string title, string message )
    {   
        DialogBoxes.ShowDialog_INFORMATION( message, title );
    }
}
