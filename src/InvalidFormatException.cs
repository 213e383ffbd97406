/*
 * Exception type offering the standard constructors: empty, message, or message with inner
 * exception.
 */
using UnityEngine;
using System;

public class InvalidFormatException : Exception {
	
	public InvalidFormatException() {}
	
	public InvalidFormatException( String message ) : base( message ) {}
	
	public InvalidFormatException( String message, Exception exc ) : base( message, exc ) {}
}
