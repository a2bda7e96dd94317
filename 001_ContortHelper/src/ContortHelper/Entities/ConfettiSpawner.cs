/*
 * Emits confetti bursts from its own position on a fixed cycle. Update starts a Routine whenever
 * the active flag is clear. The routine adds one BetterConfettiRenderer with a randomly chosen
 * texture, then keeps the flag set for delaySpawn seconds. ConfettiSpawnerPath reuses this loop
 * and only moves Position.
 */
using System;
using System.Collections;
using System.Linq;
using Monocle;
using Celeste;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using static Celeste.GFX;

namespace ContortHelper {
	[CustomEntity("ContortHelper/ConfettiSpawner")]
	public class ConfettiSpawner : Entity, IConfetti {
		public ConfettiSpawner(Vector2 position, string audioEvent, int amount, int depth, MTexture[] textures,
			Color[] colors, Vector2 offsetX, Vector2 offsetY, Vector2 duration, Vector2 fallSpread, Vector2 fallSpeed,
			float rotation, float delaySpawn) : base(
			position) {
			this.audioEvent = audioEvent;
			this.amount = amount;
			this.depth = depth;
			this.textures = textures;
			this.colors = colors;
			this.offsetX = offsetX;
			this.offsetY = offsetY;
			this.duration = duration;
			this.fallSpread = fallSpread;
			this.fallSpeed = fallSpeed;
			this.rotation = rotation;
			this.delaySpawn = delaySpawn;
		}

		/// <summary>
		/// Map constructor; the default delay is 0.5 seconds, and the configured depth is lowered
		/// by 10.
		/// </summary>
		public ConfettiSpawner(EntityData data, Vector2 offset) : this(data.Position + offset,
			data.Attr("audioEvent", "event:/game/07_summit/checkpoint_confetti"), data.Int("amount", 30),
			data.Int("depth", -10000) - 10,
			EntityDatas.Textures(data, GFX.Game, "textures", DefaultTexture).ToArray(),
			EntityDatas.Colors(data, "colors", ColorUtilities.Colors("fe2074,205efe,cefe20")).ToArray(),
			EntityDatas.Vector2(data, "offsetX", -3, 3, "Minimum", "Maximum"),
			EntityDatas.Vector2(data, "offsetY", -3, 3, "Minimum", "Maximum"),
			EntityDatas.Vector2(data, "duration", 2, 4, "Minimum", "Maximum"),
			EntityDatas.Vector2(data, "fallSpread", 0, 0, "Minimum", "Maximum"),
			EntityDatas.Vector2(data, "fallSpeed", 20, 20, "Minimum", "Maximum"), data.Float("rotation", 4f),
			data.Float("delaySpawn", 0.5f)) { }

		/// <summary>
		/// Fallback texture path, also used by the path variant's data constructor.
		/// </summary>
		public const string DefaultTexture = "particles/confetti";
		private readonly string audioEvent;
		private readonly int amount;
		private readonly int depth;
		private readonly MTexture[] textures;
		private readonly Color[] colors;
		private readonly Vector2 offsetX;
		private readonly Vector2 offsetY;
		private readonly Vector2 duration;
		private readonly Vector2 fallSpread;
		private readonly Vector2 fallSpeed;
		private readonly float rotation;
		private readonly float delaySpawn;
		
		/// <summary>
		/// Set for the whole cooldown, so only one routine runs at a time.
		/// </summary>
		private bool active;

		public IEnumerator Routine() {
			active = true;
			// Uses the current Position, so a moving subclass spawns along its route.
			Scene.Add(new BetterConfettiRenderer(Position, audioEvent, amount,
				Calc.Choose(Calc.Random, textures)!, colors, offsetX, offsetY, duration, fallSpread,
				fallSpeed, rotation) {Depth = depth});
			// With a delay of 0 or less, the flag is cleared in the same step, so a new burst
			// starts on every update.
			if (delaySpawn > 0)
				yield return delaySpawn;
			active = false;
		}

		public override void Update() {
			base.Update();
			if (!active)
				Add(new Coroutine(Routine()));
		}
	}
}
