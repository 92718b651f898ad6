/*
 * Callback signature reporting a SaveSystem.SaveJob together with its SaveResult.
 */
using UnityEngine;

public delegate void SaveSystemDelegate(SaveSystem.SaveJob job, SaveResult result);
