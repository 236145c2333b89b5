// Stand-in for FMOD Studio and its Unity integration: only the members that the scripts call.
// It plays no audio: it writes a console line for each start and stop, with the path and the 3D
// position, and for each parameter value that changes.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace FMOD
{
    public struct VECTOR
    {
        public float x, y, z;
        public override string ToString() => $"({x:0.##}, {y:0.##}, {z:0.##})";
    }

    public struct ATTRIBUTES_3D
    {
        public VECTOR position;
    }
}

namespace FMOD.Studio
{
    public enum STOP_MODE { ALLOWFADEOUT }

    public class EventInstance
    {
        readonly string path;
        readonly Dictionary<string, float> parameters = new();
        ATTRIBUTES_3D attributes;

        public EventInstance(string path) => this.path = path;

        public void start() => Console.WriteLine($"FMOD start {path} at {attributes.position}");

        public void stop(STOP_MODE mode) => Console.WriteLine($"FMOD stop {path} at {attributes.position}");

        // Called every frame, so it only keeps the position.
        public void set3DAttributes(ATTRIBUTES_3D attributes) => this.attributes = attributes;

        public void setParameterByName(string name, float value)
        {
            if (parameters.TryGetValue(name, out var old) && old == value)
                return;
            parameters[name] = value;
            Console.WriteLine($"FMOD {path} {name} = {value:0.##}");
        }

        // Nothing is held for an instance, so there is nothing to free.
        public void release() { }
    }
}

namespace FMODUnity
{
    public static class RuntimeManager
    {
        public static FMOD.Studio.EventInstance CreateInstance(string path) => new(path);
    }

    public static class RuntimeUtils
    {
        public static FMOD.ATTRIBUTES_3D To3DAttributes(Vector3 position) =>
            new() { position = new() { x = position.x, y = position.y, z = position.z } };
    }
}
