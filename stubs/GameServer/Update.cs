// Stand-in for the game's servers, the update part: the CDN address (login.php?do=cdnurl), the
// game data catalogues (cards, skills, runes, maps, legion settings) from data.json, the patch
// registry under the host and the patches under the CDN address, built from data.json's
// "update" as the engine stand-in's bundle files, and the data version every game reply names.
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;

namespace ServerStandIn
{
	public sealed partial class Server
	{
		void RegisterUpdate()
		{
			Route("login.php", "cdnurl", req => Reply.Ok(new JsonObject { ["cdnurl"] = "http://127.0.0.1:" + (int)Settings()["port"] + "/" + Update["cdn"] }));
			Route("card.php", "GetAllCard", req => Reply.Ok(new JsonObject { ["Cards"] = Data["cards"].DeepClone() }));
			Route("card.php", "GetAllSkill", req => Reply.Ok(new JsonObject { ["Skills"] = Data["skills"].DeepClone() }));
			Route("rune.php", "GetAllRune", req => Reply.Ok(new JsonObject { ["Runes"] = Data["runes"].DeepClone() }));
			Route("mapstage.php", "GetAllMap", req => Reply.Ok(new JsonObject { ["Maps"] = Data["maps"].DeepClone() }));
			Route("legion.php", "GetAllSetting", req => Reply.Ok(new JsonObject { ["Settings"] = Data["legionSettings"].DeepClone() }));
			// The registry: a text asset "registry", a JSON array of [asset path, type, patch version].
			Route("public/wp8/registry_android.patch", null, req => Bundle(new JsonArray(new JsonObject
			{
				["name"] = "registry", ["type"] = "UnityEngine.TextAsset",
				["text"] = new JsonArray(Assets().Select(a => (JsonNode)new JsonArray(a["name"].DeepClone(), a["type"].DeepClone(), a["version"].DeepClone())).ToArray()).ToJsonString(),
			})));
			// A patch holds the assets of its version.
			foreach (int version in Assets().Select(a => (int)a["version"]).Distinct())
				Route(Update["cdn"] + "patch_android_" + version + ".patch", null, req => Bundle(new JsonArray(Assets().Where(a => (int)a["version"] == version).Select(a =>
				{
					JsonObject asset = (JsonObject)a.DeepClone();
					asset.Remove("version");
					return (JsonNode)asset;
				}).ToArray())));
		}

		JsonNode Update { get { return Data["update"]; } }

		JsonObject[] Assets() { return Update["assets"].AsArray().Cast<JsonObject>().ToArray(); }

		static Reply Bundle(JsonArray assets) { return Reply.Bytes(Encoding.UTF8.GetBytes(new JsonObject { ["assets"] = assets }.ToJsonString())); }

		/// <summary>Every game reply names the server's data version, which the client last updated to or not.</summary>
		Reply Versioned(Reply reply)
		{
			JsonObject body = reply.ContentType.StartsWith("application/json") ? JsonNode.Parse(reply.Body) as JsonObject : null;
			if (body == null || body.ContainsKey("version") || Update == null) return reply;
			body["version"] = Update["version"].DeepClone();
			reply.Body = Encoding.UTF8.GetBytes(body.ToJsonString());
			return reply;
		}
	}
}
