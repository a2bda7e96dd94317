/*
 * Repeatedly spawns confetti bursts at random points inside its rectangle. Whenever no burst is
 * cooling down, Update starts amountPerUpdate Routine coroutines. Each coroutine picks a point,
 * adds a BetterConfettiRenderer there and holds the shared active flag for a delay drawn from
 * delaySpawn. With amountPerUpdate 3 and a delay of 0.25, three bursts appear roughly every
 * quarter second.
 */
using System;
using System.Collections;
using System.Linq;
using Celeste;
using Microsoft.Xna.Framework;
using Monocle;
using static Celeste.GFX;
using Celeste.Mod.Entities;

namespace ContortHelper {
	[CustomEntity("ContortHelper/ConfettiSpawnZone")]
	public class ConfettiSpawnZone : Entity, IConfetti {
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
		private readonly Vector2 delaySpawn;
		private readonly int amountPerUpdate;

		public ConfettiSpawnZone(Vector2 position, float width, float height, string audioEvent, int amount, int depth, MTexture[] textures, Color[] colors, Vector2 offsetX, Vector2 offsetY, Vector2 duration, Vector2 fallSpread, Vector2 fallSpeed, float rotation, Vector2 delaySpawn, int amountPerUpdate) : base(position) {
			Collider = new Hitbox(width, height);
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
			this.amountPerUpdate = amountPerUpdate;
		}

		/// <summary>
		/// Map constructor; the size comes from the placed rectangle, and the configured depth is
		/// lowered by 10.
		/// </summary>
		public ConfettiSpawnZone(EntityData data, Vector2 offset) : this(data.Position + offset, data.Width, data.Height,
			data.Attr("audioEvent", "event:/game/07_summit/checkpoint_confetti"), data.Int("amount", 30),
			data.Int("depth", -10000) - 10,
			EntityDatas.Textures(data, GFX.Game, "textures", "particles/confetti").ToArray(),
			EntityDatas.Colors(data, "colors", ColorUtilities.Colors("fe2074,205efe,cefe20")).ToArray(),
			EntityDatas.Vector2(data, "offsetX", -3, 3, "Minimum", "Maximum"),
			EntityDatas.Vector2(data, "offsetY", -3, 3, "Minimum", "Maximum"),
			EntityDatas.Vector2(data, "duration", 2, 4, "Minimum", "Maximum"),
			EntityDatas.Vector2(data, "fallSpread", 0, 0, "Minimum", "Maximum"),
			EntityDatas.Vector2(data, "fallSpeed", 20, 20, "Minimum", "Maximum"), data.Float("rotation", 4f),
			EntityDatas.Vector2(data, "delaySpawn", 0.25f, 0.25f, "Minimum", "Maximum"), data.Int("amountPerUpdate", 1)
		) { }

		public IEnumerator Routine() {
			active = true;
			// The point is chosen uniformly in the box from Position to Position plus Width and
			// Height; a zero-size box always spawns at Position.
			var position = Position + new Vector2(Calc.Range(Calc.Random, 0, Width),
				Calc.Range(Calc.Random, 0, Height));
			Scene.Add(new BetterConfettiRenderer(position, audioEvent, amount,
				Calc.Choose(Calc.Random, textures)!, colors, offsetX, offsetY, duration, fallSpread,
				fallSpeed, rotation) {Depth = depth});
			// Each routine draws its own delay, and the first one to finish clears the flag shared
			// by all of them.
			float delay = Vectors.Range(delaySpawn);
			if (delay > 0)
				yield return delay;
			active = false;
		}

		/// <summary>
		/// Cooldown flag; while it is set, Update starts no new bursts.
		/// </summary>
		private bool active;

		public override void Update() {
			base.Update();
			if (active)
				return;
			for (int i = 0; i < amountPerUpdate; i++)
				Add(new Coroutine(Routine()));
		}
		
        public override void DebugRender(Camera camera) {
            Collider?.Render(camera, Collidable ? Color.SkyBlue : Color.DeepSkyBlue);
        }
    }
}
