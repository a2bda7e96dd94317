/*
 * Trigger that spawns one confetti burst each time its Routine runs, using settings read once from
 * map data. The burst goes to the trigger's first node if it has one, otherwise to the center of a
 * living player, otherwise to the trigger's own position.
 */
using System.Linq;
using Celeste;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;
using static Celeste.GFX;

namespace ContortHelper {
	[CustomEntity("ContortHelper/CustomConfettiTrigger")]
	public class CustomConfettiTrigger : AbstractTrigger, IConfetti {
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
		/// <summary>
		/// Optional fixed burst point; when present, it takes priority over the player.
		/// </summary>
		private readonly Vector2? node;
		
		public CustomConfettiTrigger(EntityData data, Vector2 offset, EntityID id) : base(data, offset, id) {
			audioEvent = data.Attr("audioEvent", "event:/game/07_summit/checkpoint_confetti");
			amount = data.Int("amount", 30);
			// The configured depth is lowered by 10, as in the other confetti spawners.
			depth = data.Int("depth", -10000) - 10;
			textures = EntityDatas.Textures(data, GFX.Game, "textures", "particles/confetti").ToArray();
			colors = EntityDatas.Colors(data, "colors", ColorUtilities.Colors("fe2074,205efe,cefe20")).ToArray();
			offsetX = EntityDatas.Vector2(data, "offsetX", -3, 3, "Minimum", "Maximum");
			offsetY = EntityDatas.Vector2(data, "offsetY", -3, 3, "Minimum", "Maximum");
			 duration = EntityDatas.Vector2(data, "duration", 2, 4, "Minimum", "Maximum");
			fallSpread = EntityDatas.Vector2(data, "fallSpread", 0, 0, "Minimum", "Maximum");
			fallSpeed = EntityDatas.Vector2(data, "fallSpeed", 20, 20, "Minimum", "Maximum");
			rotation = data.Float("rotation", 4f);
			node = data.FirstNodeNullable(offset);
		}

		/// <summary>
		/// player may be null, and a dead player is ignored; in both cases the burst falls back to
		/// the trigger's position.
		/// </summary>
		public override void Routine() {
			Player player = Scene.Tracker.GetEntity<Player>();
			Vector2 position = Position;
			if (node.HasValue)
				position = node.GetValueOrDefault(Position);
			else if (player != null && !player.Dead)
				position = player.Center;
			Scene.Add(new BetterConfettiRenderer(position, audioEvent, amount,
				Calc.Choose(Calc.Random, textures)!, colors, offsetX, offsetY, duration, fallSpread,
				fallSpeed, rotation) {Depth = depth});
		}
	}
}
