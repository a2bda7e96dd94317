/*
 * A ConfettiSpawner that travels back and forth between its start and its first node while it
 * keeps spawning bursts. A looping tween moves Position and flips the goBack flag each time a leg
 * ends, so the direction alternates.
 */
using System.Linq;
using Celeste;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;
using static Celeste.GFX;

namespace ContortHelper {
	[CustomEntity("ContortHelper/ConfettiSpawnerPath")]
	public class ConfettiSpawnerPath : ConfettiSpawner {
		private bool goBack;

		public ConfettiSpawnerPath(Vector2 position, string audioEvent, int amount, int depth, MTexture[] textures,
			Color[] colors, Vector2 offsetX, Vector2 offsetY, Vector2 duration, Vector2 fallSpread, Vector2 fallSpeed,
			float rotation, float delaySpawn, Vector2 node, float moveSpeed, Ease.Easer moveEaser) : base(position,
			audioEvent, amount, depth, textures, colors, offsetX, offsetY, duration, fallSpread, fallSpeed, rotation,
			delaySpawn) {
			// moveSpeed is passed as the tween's duration, so it is the number of seconds per leg:
			// larger values mean slower travel. The lerp ends use the constructor's position
			// argument, not the current Position.
			var tween = Tween.Create(Tween.TweenMode.Looping, moveEaser, moveSpeed, true);
			tween.OnUpdate = t => Position = goBack
				? Vector2.Lerp(node, position, t.Eased)
				: Vector2.Lerp(position, node, t.Eased);
			// Flipping the flag here swaps the lerp ends for the next loop, which turns the
			// looping tween into a ping-pong.
			tween.OnComplete = _ => goBack = !goBack;
			Add(tween);
		}

		/// <summary>
		/// Without a node, the target equals the start, so the spawner stays in place.
		/// </summary>
		public ConfettiSpawnerPath(EntityData data, Vector2 offset) : this(data.Position + offset,
			data.Attr("audioEvent", "event:/game/07_summit/checkpoint_confetti"), data.Int("amount", 30),
			data.Int("depth", -10000) - 10,
			EntityDatas.Textures(data, GFX.Game, "textures", DefaultTexture).ToArray(),
			EntityDatas.Colors(data, "colors", ColorUtilities.Colors("fe2074,205efe,cefe20")).ToArray(),
			EntityDatas.Vector2(data, "offsetX", -3, 3, "Minimum", "Maximum"),
			EntityDatas.Vector2(data, "offsetY", -3, 3, "Minimum", "Maximum"),
			EntityDatas.Vector2(data, "duration", 2, 4, "Minimum", "Maximum"),
			EntityDatas.Vector2(data, "fallSpread", 0, 0, "Minimum", "Maximum"),
			EntityDatas.Vector2(data, "fallSpeed", 20, 20, "Minimum", "Maximum"), data.Float("rotation", 4f),
			data.Float("delaySpawn", 0.5f), data.FirstNodeNullable(offset) ?? (data.Position + offset),
			data.Float("moveSpeed", 1.181818f), EntityDatas.Easer(data, "moveEaser", Ease.CubeInOut)
		) { }
	}
}
