/*
 * Shared callback signatures for screenshot delivery, dialogs, button clicks, HUD buttons, and
 * generic Callback forms taking zero to three typed arguments.
 */
using UnityEngine;


public delegate void TakeScreenshotDelegate( Texture2D screenshot );

public delegate void DialogDelegate();
public delegate void ButtonClickDelegate( GameObject obj );
public delegate void HUDButtonDelegate();

public delegate void Callback();
public delegate void Callback<T>(T arg1);
public delegate void Callback<T, U>(T arg1, U arg2);
public delegate void Callback<T, U, V>(T arg1, U arg2, V arg3);
