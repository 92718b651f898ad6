/*
 * Assertion helper that throws a plain Exception carrying the message when the condition is false.
 */
using UnityEngine;
using System;
using System.Diagnostics;

public class DebugUtils {

    /// <summary>
    /// When DEBUG is not defined, calls to this method are removed, including the evaluation of
    /// their arguments.
    /// </summary>
    [Conditional("DEBUG")]
    public static void Assert(bool condition, string message) {
        if (!condition) {
            throw new Exception(message);
        }
    }
}
