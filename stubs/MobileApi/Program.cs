// Stands in for the company's mobile API server that the app calls under /mobileapi/.
// Plain http on 127.0.0.1; paths are case-insensitive. Every route except "/" and the images
// needs "Authorization: Basic base64(user:password)" of a user in seed.json, else 401.
//   GET  /                                   reachability check
//   GET  /mobileapi/user/token               -> TokenResponse {UserId, AuthenticationTicket}
//   POST /mobileapi/user/InitDataNew         body InitPostData -> that user's UserTaggingInitData
//   GET  /mobileapi/user/TestApiServerV2     -> ServerCurrentDateTimeResponse
//   GET  /mobileapi/images/{name}            reference image named by a question (PNG made at start)
//   POST /mobileapi/Packet/UploadPacket/     multipart/form-data; the part holding a zip with the
//                                            SurveyPacketList JSON (*.txt or *.json) and its media
//                                            -> receipt {Id, SurveyId, SurveyUploadStatus, PacketCount, Media}
//   GET  /mobileapi/Packet/{id}              receipt of a stored packet (SurveyUploadStatus 3 = Uploaded), 404 if unknown
//   POST /mobileapi/Location/Note            body UserLocationNote -> the saved note (NoteId given when 0)
//   POST /mobileapi/Location/Contact         body UserLocationContact -> the saved contact (ContactId given when 0)
// Options: --port N (default 5080) or --urls URL; --data DIR (default a new temp folder), where it keeps
// packets/{id}.json (status set to Uploaded), packets/{id}/{media}, notes.json and contacts.json.
using System;
using System.IO;
using System.Globalization;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Net.Http.Headers;
using MobileApi;

var builder = WebApplication.CreateBuilder(args);
builder.Logging.SetMinimumLevel(LogLevel.Warning);
if (builder.Configuration["urls"] == null)
	builder.WebHost.UseUrls("http://127.0.0.1:" + (builder.Configuration["port"] ?? "5080"));
var dataDir = builder.Configuration["data"] ?? Directory.CreateTempSubdirectory("mobileapi-").FullName;
var store = new Store(Path.Combine(AppContext.BaseDirectory, "seed.json"), dataDir);
var app = builder.Build();

IResult Json(JsonNode node) => Results.Content(node.ToJsonString(Store.Output), "application/json");
IResult Unauthorized(HttpContext c)
{
	c.Response.Headers.WWWAuthenticate = "Basic realm=\"mobileapi\"";
	return Results.StatusCode(401);
}
async Task<JsonObject> ReadObject(HttpRequest request)
{
	try { return JsonNode.Parse(await new StreamReader(request.Body).ReadToEndAsync()) as JsonObject; }
	catch (System.Text.Json.JsonException) { return null; }
}

app.MapGet("/", () => "MobileApi stand-in");

app.MapGet("/mobileapi/user/token", (HttpContext c) =>
{
	var user = store.User(c.Request.Headers.Authorization);
	if (user == null) return Unauthorized(c);
	return Json(new JsonObject { ["UserId"] = (string)user["UserId"], ["AuthenticationTicket"] = Guid.NewGuid().ToString("N") });
});

app.MapPost("/mobileapi/user/InitDataNew", (HttpContext c) =>
{
	var user = store.User(c.Request.Headers.Authorization);
	if (user == null) return Unauthorized(c);
	return Json(store.InitData(user, "http://" + c.Request.Host.Value + "/mobileapi/images/"));
});

app.MapGet("/mobileapi/user/TestApiServerV2", (HttpContext c) =>
{
	if (store.User(c.Request.Headers.Authorization) == null) return Unauthorized(c);
	return Json(new JsonObject { ["current_date_time"] = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture) });
});

app.MapGet("/mobileapi/images/{name}", (string name) =>
	store.Images.TryGetValue(name, out var png) ? Results.File(png, "image/png") : Results.NotFound());

app.MapPost("/mobileapi/Packet/UploadPacket", async (HttpContext c) =>
{
	if (store.User(c.Request.Headers.Authorization) == null) return Unauthorized(c);
	if (!MediaTypeHeaderValue.TryParse(c.Request.ContentType, out var type) || type.Boundary.Length == 0)
		return Results.BadRequest("multipart/form-data with a boundary expected");
	try
	{
		var reader = new MultipartReader(HeaderUtilities.RemoveQuotes(type.Boundary).Value, c.Request.Body);
		for (var section = await reader.ReadNextSectionAsync(); section != null; section = await reader.ReadNextSectionAsync())
		{
			var body = new MemoryStream();
			await section.Body.CopyToAsync(body);
			var bytes = body.GetBuffer();
			if (body.Length < 4 || bytes[0] != 'P' || bytes[1] != 'K')
				continue;
			body.Position = 0;
			var receipt = store.SavePacket(body);
			return receipt == null ? Results.BadRequest("the zip holds no SurveyPacketList with an Id") : Json(receipt);
		}
	}
	catch (Exception ex) when (ex is IOException || ex is InvalidDataException)
	{
		return Results.BadRequest("unreadable upload: " + ex.Message);
	}
	return Results.BadRequest("no zip part in the upload");
});

app.MapGet("/mobileapi/Packet/{id:guid}", (HttpContext c, Guid id) =>
{
	if (store.User(c.Request.Headers.Authorization) == null) return Unauthorized(c);
	var receipt = store.PacketReceipt(id);
	return receipt == null ? Results.NotFound() : Json(receipt);
});

app.MapPost("/mobileapi/Location/{kind}", async (HttpContext c, string kind) =>
{
	var note = kind.Equals("Note", StringComparison.OrdinalIgnoreCase);
	if (!note && !kind.Equals("Contact", StringComparison.OrdinalIgnoreCase)) return Results.NotFound();
	var user = store.User(c.Request.Headers.Authorization);
	if (user == null) return Unauthorized(c);
	var item = await ReadObject(c.Request);
	if (item == null) return Results.BadRequest("JSON object expected");
	var saved = store.SaveAccountItem(user, item, note);
	return saved == null ? Results.NotFound("unknown location or id for this user") : Json(saved);
});

app.Start();
Console.WriteLine("MobileApi listening on " + string.Join(", ", app.Urls) + "; data in " + dataDir);
app.WaitForShutdown();
