/*
 * Delegate signatures taking a UnityWebRequest, no arguments, or a text string.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace WebRequest
{
    public delegate void WWWCallback(UnityWebRequest www);
    public delegate void Callback();
    public delegate void TextCallback(string text);
}
