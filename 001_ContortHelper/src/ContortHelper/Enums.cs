namespace ContortHelper {
    /// <summary>The entities confetti is attached to.</summary>
    public enum AttachTo {
        All, Player, Spikes, ZipMover, Refill, Strawberry, DreamBlock, Chaser, TouchSwitch, TouchGate, Key, LockDoor, Oshiro,
        Spinner, Cloud, Booster, MoveBlock, Snowball, Seeker, SwapBlock, TheoCrystal, Torch, CrushBlock, Feather, Boss,
        BounceBlock, Glider, Puffer
    }

    /// <summary>How a modifier changes a value.</summary>
    public enum ArithmeticOperations {
        Addition, Subtraction, Multiplication, Division, Set
    }

    /// <summary>How a value is compared with a modifier.</summary>
    public enum ConditionalOperations {
        LessThan, LessThanOrEqualTo, EqualTo, GreaterThan, GreaterThanOrEqualTo
    }
}
