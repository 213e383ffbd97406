using UnityEngine;
using System;

/// <summary>
/// Keeps track of all the settings for the program.
/// </summary>
public class CommandLineSettings
{
    /// <summary>
    /// Is the current session to unregister the license key.
    /// </summary>
    public bool isUnregister;
    
    /// <summary>
    /// Is the current session to register a license key.
    /// </summary>
    public bool isRegister;

    /// <summary>
    /// Is the current session has verbose mode.
    /// </summary>
    public bool isVerbose;

    /// <summary>
    /// Is this program started from command line.
    /// </summary>
    public bool hasCommandLine;

    /// <summary>
    /// Keeps all input parameters as strings without any checkings.
    /// </summary>
    public string texturePath = string.Empty;
    /// <summary>
    /// The remaining fields also start empty rather than null, so the Length checks in isValid
    /// never meet a null.
    /// </summary>
    public string outDirectory = string.Empty;
    public string outFileName = string.Empty;
    public string filename = string.Empty;
    public string filePath = string.Empty;
    public string registerKey = string.Empty;

    /// <summary>
    /// Checks this instance of settings for all mandatory values.
    /// </summary>
    public bool isValid()
    {
        // All five export values must be non-empty; a flag given without a following value leaves
        // its field empty and fails here.
        if ( texturePath.Length < 1 ) return false;
        if ( filename.Length < 1 ) return false;
        if ( filePath.Length < 1 ) return false;
        if ( outDirectory.Length < 1 ) return false;
        if ( outFileName.Length < 1 ) return false;

        return true;
    }

    /// <summary>
    /// Checks this instance for mandatory parameters for registration process.
    /// </summary>
    public bool isValidRegistration()
    {
        // A key alone is not enough; isRegister is only set together with the key, so both come
        // from the same "-registerKey" argument.
        if ( !isRegister || registerKey.Length < 1 ) return false;

        return true;
    }
}

/// <summary>
/// Retrieves command line arguments.
/// </summary>
public class CommandLineReader : MonoBehaviour
{
    /// <summary>
    /// Keeps all the settings.
    /// </summary>
    public CommandLineSettings settings;

    /// <summary>
    /// The Singleton instance.
    /// </summary>
	private static CommandLineReader msInstance = null;
    public static CommandLineReader instance
    {
		get
        {
			return msInstance;
		}
	}

    void Awake()
    {
        DontDestroyOnLoad( gameObject );

        // Set before initialize so printHelp, which reads msInstance, finds this instance; a later
        // Awake on another copy replaces it.
        msInstance = this;

        initialize();
    }

    // Use this for initialization
    void initialize()
    {
        // A settings object assigned before Awake is kept and filled in rather than replaced.
        if ( settings == null )
        {
            settings = new CommandLineSettings();
        }

        // Element 0 is the executable path; it matches no switch and is simply skipped.
        string[] args = Environment.GetCommandLineArgs();
        int count = args.Length;
        
        if ( count > 0 )
        {
            int i = 0;
            
            Console.WriteLine( "Start application with parameters:" );
            
            while ( i < count )
            {
                Console.WriteLine( args[ i ] );

                // processArgument always advances i at least once, so this loop always ends; a
                // switch with a value advances it twice.
                processArgument( args[ i ], args, ref i );
            }
        }
        
        // Check if the mandatory parameters are present.
        if ( settings.isValid() || settings.isValidRegistration() )
        {
            Console.WriteLine( "continue export" );

            // Set only when either an export or a registration is complete; "-unregister" alone
            // does not set it.
            settings.hasCommandLine = true;
        }
        else
        {
            // Print out help if parameters are not valid.
            printHelp();
        }
    }

    private void processArgument( string argument, string[] commandLineArgs, ref int index ) 
    {
        switch ( argument ) 
        {
            // Register a serial number.
            case "-registerKey":
                // Moves onto the value; if the switch is the last argument, nothing is stored and
                // the final increment ends the loop.
                ++index;
                if ( index < commandLineArgs.Length )
                {
                    Console.WriteLine( "Register with key " + commandLineArgs[ index ] );
                    
                    settings.isRegister = true;
                    settings.registerKey = commandLineArgs[ index ];
                }
                break;
            
            // Unregister from a previously registered serial number.
            case "-unregister":
                settings.isUnregister = true;
                break;

            // Textures directory in .farw export.
            case "-textureDir":
                ++index;
                if ( index < commandLineArgs.Length )
                {
                    // A separator is appended, so "-textureDir tex" yields "tex/".
                    settings.texturePath = commandLineArgs[ index ] + Constants.folderSeparator;
                }
                break;
            
            // FBX file name for .farw exports.
            case "-fbxFileName":
                ++index;
                if ( index < commandLineArgs.Length )
                {
                    // extract file name from input
                    settings.filename = commandLineArgs[ index ];
                    try
                    {
                        // On failure the raw argument kept above stays as the file name.
                        settings.filename = System.IO.Path.GetFileName( commandLineArgs[ index ] );
                    }
                    catch ( Exception e )
                    {
                        Console.WriteLine( "Catch crash at file name: " + commandLineArgs[ index ] + ". Exception :" + e.Message );
                    }

                    // extract directory path from input
                    try
                    {
                        // Removes the file name with either separator, for example
                        // "C:\models\car.fbx" gives "C:\models". Every occurrence is removed, not
                        // only the last one.
                        settings.filePath = System.IO.Path.GetFullPath( commandLineArgs[ index ] ).Trim().Replace( Constants.folderSeparator + settings.filename, string.Empty ).Replace( "\\" + settings.filename, string.Empty );
                    }
                    catch ( Exception e )
                    {
                        // An empty path makes isValid fail, so a bad file argument leads to the
                        // help text.
                        settings.filePath = string.Empty;
                        Console.WriteLine( "Catch crash at file path : " + commandLineArgs[ index ] + ". Exception :" + e.Message );
                    }
                }
                break;
            
            // Output directory.
            case "-outDirectory":
                ++index;
                if ( index < commandLineArgs.Length )
                {
                    settings.outDirectory = commandLineArgs[ index ];
                }
                break;
            
            // Output file name for .farw exports.
            case "-outFileName":
                ++index;
                if ( index < commandLineArgs.Length )
                {
                    settings.outFileName = commandLineArgs[ index ];
                }
                break;

            // Turns on verbose mode.
            case "-verbose":
                settings.isVerbose = true;
                break;
        }
        
        // Steps past the switch itself, or past its value for switches that read one; unknown
        // arguments are skipped one at a time.
        ++index;
    }

    /// <summary>
    /// Displays all the options available at command line.
    /// </summary>
    public static void printHelp()
    {
        // Prints nothing when the settings are null.
        if (msInstance.settings != null) {
            Console.WriteLine( "Wrong input parameters. " );
            Console.WriteLine( "textureDir : " + msInstance.settings.texturePath );
            Console.WriteLine( "fbxFileName : " + msInstance.settings.filename );
            Console.WriteLine( "outDirectory : " + msInstance.settings.outDirectory );
            Console.WriteLine( "outFileName : " + msInstance.settings.outFileName );
            Console.WriteLine( "Mandatory parameters:" );
            Console.WriteLine( "-textureDir -- path to directory with textures" );
            Console.WriteLine( "-fbxFileName -- full path and name of FBX file" );
            Console.WriteLine( "-outDirectory -- path to output directory" );
            Console.WriteLine( "-outFileName -- name of output file" );
            Console.WriteLine( "Optional parameters:" );
            Console.WriteLine( "-verbose -- turn on verbose mode" );
            Console.WriteLine( "-registerKey -- a license key to register the application" );
            Console.WriteLine( "-unregister -- remove license for the application" );
        }
    }
}
