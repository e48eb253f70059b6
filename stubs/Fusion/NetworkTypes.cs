// Stand-in for Photon Fusion's small network value types: PlayerRef, SceneRef, TickTimer, NetworkBool, NetworkButtons, NetworkString.
using System;

namespace Fusion
{
    public readonly struct PlayerRef : IEquatable<PlayerRef>
    {
        private readonly int id;

        private PlayerRef(int id)
        {
            this.id = id;
        }

        public static PlayerRef None => default;
        public static PlayerRef FromIndex(int index) => new PlayerRef(index + 1);

        public int AsIndex => id - 1;
        public bool IsRealPlayer => id > 0;

        public bool Equals(PlayerRef other) => id == other.id;
        public override bool Equals(object obj) => obj is PlayerRef other && Equals(other);
        public override int GetHashCode() => id;
        public static bool operator ==(PlayerRef a, PlayerRef b) => a.id == b.id;
        public static bool operator !=(PlayerRef a, PlayerRef b) => a.id != b.id;
        public override string ToString() => id == 0 ? "[Player:None]" : $"[Player:{id}]";
    }

    public readonly struct SceneRef
    {
        private readonly int value;

        private SceneRef(int value)
        {
            this.value = value;
        }

        public static SceneRef FromIndex(int index) => new SceneRef(index + 1);
    }

    public struct TickTimer
    {
        private int target;

        public bool IsRunning => target != 0;

        public static TickTimer CreateFromSeconds(NetworkRunner runner, float delayInSeconds)
        {
            int ticks = Math.Max(0, (int)Math.Ceiling(delayInSeconds * runner.TickRate - 0.0001));
            return new TickTimer { target = runner.CurrentTick + ticks };
        }

        public bool Expired(NetworkRunner runner) => IsRunning && runner != null && runner.CurrentTick >= target;

        public bool ExpiredOrNotRunning(NetworkRunner runner) => !IsRunning || Expired(runner);

        public float? RemainingTime(NetworkRunner runner)
        {
            if (!IsRunning || runner == null) return null;
            return Math.Max(0, target - runner.CurrentTick) * runner.DeltaTime;
        }
    }

    public readonly struct NetworkBool : IEquatable<NetworkBool>
    {
        private readonly bool value;

        private NetworkBool(bool value)
        {
            this.value = value;
        }

        public static implicit operator bool(NetworkBool value) => value.value;
        public static implicit operator NetworkBool(bool value) => new NetworkBool(value);

        public bool Equals(NetworkBool other) => value == other.value;
        public override bool Equals(object obj) => obj is NetworkBool other && Equals(other);
        public override int GetHashCode() => value ? 1 : 0;
        public override string ToString() => value.ToString();
    }

    public struct NetworkButtons
    {
        private int bits;

        public bool IsSet<T>(T button) where T : struct, Enum => (bits & Mask(button)) != 0;

        public void Set<T>(T button, bool state) where T : struct, Enum
        {
            if (state) bits |= Mask(button);
            else bits &= ~Mask(button);
        }

        public bool WasPressed<T>(NetworkButtons previous, T button) where T : struct, Enum
            => IsSet(button) && !previous.IsSet(button);

        private static int Mask<T>(T button) where T : struct, Enum => 1 << Convert.ToInt32(button);
    }

    public interface IFixedStorage
    {
    }

    public struct _32 : IFixedStorage
    {
    }

    public struct NetworkString<TSize> : IEquatable<NetworkString<TSize>> where TSize : unmanaged, IFixedStorage
    {
        private string value;

        /// <summary>
        /// The whole string is kept; Fusion's NetworkString holds at most the capacity that TSize
        /// gives it.
        /// </summary>
        public static implicit operator NetworkString<TSize>(string value) => new NetworkString<TSize> { value = value };

        public bool Equals(NetworkString<TSize> other) => ToString() == other.ToString();
        public override bool Equals(object obj) => obj is NetworkString<TSize> other && Equals(other);
        public override int GetHashCode() => ToString().GetHashCode();
        public override string ToString() => value ?? string.Empty;
    }
}
