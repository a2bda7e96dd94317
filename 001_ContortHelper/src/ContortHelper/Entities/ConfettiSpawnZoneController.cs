/*
 * Builds a zero-size ConfettiSpawnZone at the room offset from map data. When added to a level, it
 * gives the zone a hitbox the size of the level's bounds, adds the zone and removes itself.
 * Because the zone picks spawn points from its Width and Height, bursts then land anywhere in that
 * room-sized rectangle.
 */
using System.Linq;
using Celeste;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;
using static Celeste.GFX;

namespace ContortHelper {
	[CustomEntity("ContortHelper/ConfettiSpawnZoneController")]
	public class ConfettiSpawnZoneController : ControllerEntity, IConfetti {
		public ConfettiSpawnZoneController(ConfettiSpawnZone zone) => this.zone = zone;

		public ConfettiSpawnZoneController(EntityData data, Vector2 offset) : this(
			new ConfettiSpawnZone(offset, 0, 0, data.Attr("audioEvent", "event:/game/07_summit/checkpoint_confetti"),
				data.Int("amount", 30), data.Int("depth", -10000) - 10,
				EntityDatas.Textures(data, GFX.Game, "textures", "particles/confetti").ToArray(),
				EntityDatas.Colors(data, "colors", ColorUtilities.Colors("fe2074,205efe,cefe20")).ToArray(),
				EntityDatas.Vector2(data, "offsetX", -3, 3, "Minimum", "Maximum"),
				EntityDatas.Vector2(data, "offsetY", -3, 3, "Minimum", "Maximum"),
				EntityDatas.Vector2(data, "duration", 2, 4, "Minimum", "Maximum"),
				EntityDatas.Vector2(data, "fallSpread", 0, 0, "Minimum", "Maximum"),
				EntityDatas.Vector2(data, "fallSpeed", 20, 20, "Minimum", "Maximum"), data.Float("rotation", 4f),
				EntityDatas.Vector2(data, "delaySpawn", 0.25f, 0.25f, "Minimum", "Maximum"),
				data.Int("amountPerUpdate", 1))) { }

		private readonly ConfettiSpawnZone zone;

		public override void Added(Scene scene) {
			base.Added(scene);
			Level level = (Level) scene;
			zone.Collider = new Hitbox(level.Bounds.Width, level.Bounds.Height, 0, 0);
			scene.Add(zone);
			RemoveSelf();
		}
	}
}
