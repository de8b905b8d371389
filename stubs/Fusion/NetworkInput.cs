// Stand-in for Photon Fusion NetworkInput, INetworkInput and NetworkBool: the input a local callback sets each tick.
using System;
using System.Runtime.InteropServices;

namespace Fusion
{
    public interface INetworkInput { }

    public sealed class NetworkInput
    {
        internal object Value;

        /// <summary>
        /// Boxes the struct into one field, which the next Set replaces; Fusion instead writes the
        /// struct into the tick's fixed-size input buffer.
        /// </summary>
        public void Set<T>(T input) where T : struct, INetworkInput => Value = input;

        public bool TryGet<T>(out T input) where T : struct, INetworkInput
        {
            if (Value is T t) { input = t; return true; }
            input = default;
            return false;
        }
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct NetworkBool : IEquatable<NetworkBool>
    {
        int value;

        public NetworkBool(bool value) { this.value = value ? 1 : 0; }

        public static implicit operator bool(NetworkBool b) => b.value != 0;
        public static implicit operator NetworkBool(bool b) => new NetworkBool(b);
        public bool Equals(NetworkBool other) => (value != 0) == (other.value != 0);
        public override bool Equals(object obj) => obj is NetworkBool b ? Equals(b) : obj is bool v && v == (value != 0);
        public override int GetHashCode() => value != 0 ? 1 : 0;
        public override string ToString() => (value != 0).ToString();
    }
}
