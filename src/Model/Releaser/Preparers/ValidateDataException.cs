/*
 * Exception type that carries only a message and no extra data.
 */
using System;

namespace SingleComponentEditor.Model.Releaser.Preparers;

public class ValidateDataException : Exception
{
    public ValidateDataException(string message) : base(message) 
    { 
    }
}
