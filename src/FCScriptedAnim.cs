/*
 * Serializable data for one Transform: delay, time, loop and coordinate types, position, rotation,
 * scale and an AnimationCurve.
 */
using UnityEngine;
using System;

[Serializable]
public class FCScriptedAnim
{
    public Transform _t;
    public float _delay;
    public float _time;
    public FCScriptAnimLoopType _loopType;
    public FCScriptAnimCoordinatesType _coordinatesType;
    public Vector3 _position;
    public Quaternion _rotation;
    public Vector3 _scale;
    public AnimationCurve _curve;
}
