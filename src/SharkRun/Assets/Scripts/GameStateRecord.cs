/*
 * A serializable snapshot of a run: row, column, speed, music time, player transform, velocity and
 * camera offset.
 */
using System;
using UnityEngine;

[Serializable]
public class GameStateRecord
{
    public int Index;
    public int rowID;
    public float PlayerSpeed;
    public float MusicPlaytime;
    public int PlayerColPos;
    public Vector3 Position;
    public Quaternion Rotation;
    public Vector3 Direction;
    public Vector3 PlayerVelocity;
    public Vector3 camOffset;
}
