namespace ContortHelper {
    /// <summary>Marks the confetti entities (so confetti is never attached to confetti).</summary>
    public interface IConfetti { }

    /// <summary>Marks the displacement burst entities.</summary>
    public interface IBurst { }

    /// <summary>Marks the light entities.</summary>
    public interface ILight { }
}
