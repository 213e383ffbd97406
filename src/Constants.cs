/*
 * Shared path separator, appended to texture directories by the command-line reader.
 */
using UnityEngine;

public class Constants  
{
    public static string folderSeparator = "/";	
}
