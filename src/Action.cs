/*
 * Declares a four-way transition kind enum and a parameterless callback delegate type.
 */
using UnityEngine;
using DG.Tweening;

public enum TRANSITION_TYPE {POSITION, ROTATION, COLOR, SCALE}; 

// Callback
public delegate void Callback(); 
