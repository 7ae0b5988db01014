// Stand-in for the program's web service: listens on 127.0.0.1 at the port from the command line (or --urls).
using MibeNix.Stubs.Dienst;

var port = args.FirstOrDefault(a => int.TryParse(a, out _)) ?? "5080";
var saat = args.FirstOrDefault(a => a.EndsWith(".json", StringComparison.OrdinalIgnoreCase))
           ?? Path.Combine(AppContext.BaseDirectory, "saat.json");

// Die Texte des Dienstes (Fehltexte der Regeln mit Beträgen) stehen deutsch, wie das Programm sie formatiert.
System.Globalization.CultureInfo.DefaultThreadCurrentCulture = System.Globalization.CultureInfo.GetCultureInfo("de-DE");
var builder = WebApplication.CreateBuilder(args.Where(a => a != port && a != saat).ToArray());
if (builder.Configuration["urls"] is null) builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
builder.Services.AddSingleton(Lager.Lies(saat));
builder.Services.AddSingleton<Melder>();
builder.Services.AddSignalR();

var app = builder.Build();
app.UseWebSockets();
app.Use(Rahmen.Fange);
app.MapHub<Fahrthub>("/hubs/fahrt");
app.MapHub<Updatehub>("/hubs/update");
Rahmen.MeldeRouten(app);
app.Run();
