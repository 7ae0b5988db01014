/*
 * Loads a gzip-packed binary road network, keeps only the parts whose archive and guard entries
 * are enabled for the player's installed archives, and turns it into a node graph with compressed
 * adjacency arrays plus 500 m spatial grids. The constructor reads every section in a fixed order:
 * archives, guards, nodes, roads, junction parts, places, ferries, lane profiles and part
 * geometry. Later sections rely on earlier ones; ferry ports, for example, are resolved through
 * the places and the node grid. Queries then use that shared state for A* routing, nearest-node
 * lookup, route polylines, road classes, roundabout exits and map line geometry. Map line geometry
 * is built from lane profiles and joined end to end.
 */
using MibeNix.Contracts.Telemetrie;

namespace MibeNix.Services;

/// <summary>
/// Das in die App eingebackene Straßennetz. Knoten sind Punkte mit Richtung im
/// Weltkoordinatensystem, Kanten sind Fahrwege und Fähren.
/// Spuren, Randstreifen und Leitlinien baut die App aus den Spurprofilen selbst nach.
/// </summary>
public sealed class Strassennetz
{
	/// <summary>
	/// Name of the embedded resource that AusDerApp opens.
	/// </summary>
	public const string Dateiname = "strassennetz-ets2.bin.gz";
	/// <summary>
	/// Archive name that counts as enabled whatever the installed archives are; DlcsIm also seeds
	/// its result with it.
	/// </summary>
	public const string Grundkarte = "base_map";
	/// <summary>
	/// Header that Lies compares against the first characters of the unpacked stream before
	/// anything else is read.
	/// </summary>
	private const string Kennung = "PSNETZ9";
	/// <summary>
	/// Lane-type codes compared in the static Klasse: code 3 with enough lanes makes a motorway,
	/// code 2 makes an expressway.
	/// </summary>
	private const byte Autobahnspur = 3;
	private const byte Schnellspur = 2;
	private const float Spurschritt = 8f;
	/// <summary>
	/// Width given to the asphalt ("bahn") lines of junction parts, which carry no lane profile of
	/// their own.
	/// </summary>
	private const float Bauteilspur = 4.6f;
	/// <summary>
	/// A guard that lists this entry is always disabled, whatever archives are present.
	/// </summary>
	private const string Gesperrt = "-";
	/// <summary>
	/// Cost multipliers for fast routing. City roads cost 3 times their length and flagged roads 5
	/// times, so a 100 m road with both flags costs 1500.
	/// </summary>
	private const float Stadtfaktor = 3f;
	private const float Meidfaktor = 5f;
	private const float Kreuzungsfaktor = 1.2f;
	/// <summary>
	/// Ferry cost is port distance times 1.5 plus 2000, so ports 10 km apart cost 17000 in both
	/// route modes.
	/// </summary>
	private const float Faehrfaktor = 1.5f;
	private const float Faehraufschlag = 2000f;
	/// <summary>
	/// Side length in metres of the square cells used by every spatial grid here.
	/// </summary>
	private const int Rasterweite = 500;
	/// <summary>
	/// Default number of Hermite steps per road, which gives 9 points.
	/// </summary>
	private const int Kurvenschritte = 8;

	/// <summary>
	/// Per-node position (x, z) and direction vector (rx, rz), indexed by node number.
	/// </summary>
	private readonly float[] _x, _z, _rx, _rz;
	/// <summary>
	/// Compressed adjacency: the edges leaving node v are the indices from _anfang[v] up to but not
	/// including _anfang[v + 1], and _ziel holds each edge's target.
	/// </summary>
	private readonly int[] _anfang, _ziel;
	/// <summary>
	/// Per-edge costs: true length in metres and the weighted cost used for fast routing.
	/// </summary>
	private readonly float[] _meter, _schnell;
	/// <summary>
	/// Per-edge road index or -1 for junction and ferry edges, and per-edge ferry course index or
	/// -1.
	/// </summary>
	private readonly int[] _strasse, _faehre;
	/// <summary>
	/// Per-road data, indexed by road number among the kept roads: end nodes, length, city flag and
	/// profile type.
	/// </summary>
	private readonly int[] _von, _nach;
	private readonly float[] _laenge;
	private readonly bool[] _stadt;
	private readonly int[] _typ;
	// Spurbau: Spuren je Seite, Abstände und Breiten in m.
	private readonly byte[] _spurenLinks = [];
	private readonly byte[] _spurenRechts = [];
	private readonly float[] _mittelabstand = [];
	private readonly float[] _breiteLinks = [], _breiteRechts = [];
	// Randstreifen außerhalb der Fahrbahn in m.
	private readonly float[] _randLinks = [], _randRechts = [];
	/// <summary>
	/// Lane type per profile, fed into Klasse.
	/// </summary>
	private readonly byte[] _spurart = [];
	// Bauteile: Kreisverkehr je Bauteiltyp, dazu Typ, Lage und Drehung (cos, sin) jedes Bauteils.
	private readonly List<bool> _kreis = [];
	/// <summary>
	/// Positioned junction parts. The index in this list is the part number used by the part grid,
	/// _bauteilknoten and _bauteileAmKnoten.
	/// </summary>
	private readonly List<(int typ, float x, float z, float cos, float sin)> _bauteile = [];
	/// <summary>
	/// Part numbers grouped by the grid cell of the part's origin.
	/// </summary>
	private readonly Dictionary<(int, int), List<int>> _bauteilraster = [];
	// Linienstücke je Bauteil als relative Geometrie mit Art: 1 Bahn, 3 Spur, 4 Mitte, sonst Rand.
	private readonly List<(byte art, float[] punkte)[]> _bauteillinien = [];
	// Spurwege je Knotenpaar; Kreuzungsgeometrie nutzt nur diese tatsächliche Verbindung.
	private readonly List<Dictionary<(byte von, byte nach), float[]>> _bauteilwege = [];
	/// <summary>
	/// Per part, its connected nodes in stored order and the rotation by which local node slots are
	/// shifted before looking up a lane path.
	/// </summary>
	private readonly List<(int[] knoten, byte anfang)> _bauteilknoten = [];
	/// <summary>
	/// Part numbers reachable from each node; only parts with a non-negative type are listed here.
	/// </summary>
	private readonly Dictionary<int, List<int>> _bauteileAmKnoten = [];
	// Kennungen der Knoten aus der Exportdatei.
	private readonly Dictionary<ulong, int> _kennungen = [];
	/// <summary>
	/// Grid of nodes that belong to some kept road or part; Naechster searches only these.
	/// </summary>
	private readonly Dictionary<(int, int), List<int>> _knotenraster = [];
	/// <summary>
	/// Grid of road numbers, each road listed once in the cell holding its midpoint.
	/// </summary>
	private readonly Dictionary<(int, int), List<int>> _strassenraster = [];
	public IReadOnlyList<Netzort> Orte { get; }
	/// <summary>
	/// Counts kept roads only; roads from disabled archives are gone.
	/// </summary>
	public int Strassenzahl => _von.Length;

	/// <summary>Die DLCs eines ausgepackten Spiels als Archiv-Kennungen.</summary>
	public static IReadOnlySet<string> DlcsIm(string? spielordner)
	{
		// Archive names are matched case-insensitively, and the base map is always included, even
		// without a game folder.
		var dlcs = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { Grundkarte };
		if (spielordner is null || !Directory.Exists(spielordner))
			return dlcs;
		foreach (var datei in Directory.EnumerateFiles(spielordner, "dlc_*.scs"))
			dlcs.Add(Path.GetFileNameWithoutExtension(datei));
		return dlcs;
	}

	/// <summary>Das mit der App ausgelieferte Straßennetz.</summary>
	public static Strassennetz AusDerApp(IReadOnlySet<string> dlcs)
	{
		// Throws rather than returns null when the embedded resource is missing.
		using var gepackt = typeof(Strassennetz).Assembly.GetManifestResourceStream(Dateiname)
			?? throw new InvalidDataException("Das Straßennetz fehlt in der App.");
		return Lies(gepackt, dlcs);
	}

	/// <summary>Aus der gepackten Exportdatei.</summary>
	public static Strassennetz Lies(Stream gepackt, IReadOnlySet<string> dlcs)
	{
		// The reader owns the gzip stream, and disposing it closes the caller's stream as well.
		using var leser = new BinaryReader(new System.IO.Compression.GZipStream(gepackt, System.IO.Compression.CompressionMode.Decompress));
		if (new string(leser.ReadChars(Kennung.Length)) != Kennung)
			throw new InvalidDataException("Das Straßennetz hat ein unbekanntes Format.");
		return new Strassennetz(leser, dlcs);
	}

	private Strassennetz(BinaryReader leser, IReadOnlySet<string> dlcs)
	{
		// An archive is enabled if it is the base map or appears in the given set.
		bool Archiv(string archiv) => archiv == Grundkarte || dlcs.Contains(archiv);
		// Archive flags are addressed by the byte index that roads, parts and places store.
		var archive = Enumerable.Range(0, leser.ReadInt32()).Select(_ => Archiv(leser.ReadString())).ToArray();
		var waechter = new Dictionary<byte, bool>();
		// Something is enabled only if its archive index is in range and enabled, and its guard is
		// 0 or known and enabled. An unknown guard number counts as disabled.
		bool Freigegeben(byte archiv, byte waechterNummer) =>
			archiv < archive.Length && archive[archiv] && (waechterNummer == 0 || waechter.GetValueOrDefault(waechterNummer));
		// Guards must be read before roads and parts, because Freigegeben consults this
		// dictionary.
		for (var id = leser.ReadInt32(); id > 0; id--)
		{
			var i = leser.ReadByte();
			// Ein Wächter ist gesperrt, wenn eines seiner DLCs dem Fahrer fehlt.
			var dlc = Enumerable.Range(0, leser.ReadByte()).Select(_ => leser.ReadString()).ToList();
			// Example: a guard listing one enabled archive and "-" is disabled, while a guard
			// listing no archives is enabled.
			waechter[i] = dlc.All(d => d != Gesperrt && Archiv(d));
		}
		// This string section is read only to move the stream past it.
		for (var id = leser.ReadInt32(); id > 0; id--)
			leser.ReadString();
		// All n nodes are stored even if unused; only referenced ones later enter the node grid.
		var n = leser.ReadInt32();
		_x = new float[n]; _z = new float[n]; _rx = new float[n]; _rz = new float[n];
		for (var i = 0; i < n; i++)
		{
			// If an export id repeats, the later node wins the lookup. The second float read is
			// skipped, so only x and z are kept.
			_kennungen[leser.ReadUInt64()] = i;
			_x[i] = leser.ReadSingle(); leser.ReadSingle(); _z[i] = leser.ReadSingle(); _rx[i] = leser.ReadSingle(); _rz[i] = leser.ReadSingle();
		}
		var kanten = new List<(int von, int nach, float meter, float schnell, int strasse, int faehre)>();
		var straßenVon = new List<int>(); var straßenNach = new List<int>();
		var straßenLaenge = new List<float>(); var straßenStadt = new List<bool>();
		var straßenTyp = new List<int>();
		var straßenkanten = new List<(int von, int nach, float laenge, float schnell, int id, int archivTyp)>();
		for (var id = leser.ReadInt32(); id > 0; id--)
		{
			var von = leser.ReadInt32();
			var nach = leser.ReadInt32();
			var laenge = leser.ReadSingle();
			var flags = leser.ReadByte();
			var typ = leser.ReadInt32();
			var archiv = leser.ReadByte();
			var waechterNummer = leser.ReadByte();
			// Skipped roads get no index, so road numbers count only the kept roads and the
			// parallel lists stay aligned.
			if (!Freigegeben(archiv, waechterNummer)) continue;
			straßenTyp.Add(typ);
			var wartet = (flags & 1) != 0;
			// Fast-route cost: bit 0 multiplies by the city factor, bit 1 by the avoid factor.
			var schnell = laenge * ((wartet ? Stadtfaktor : 1f) * ((flags & 2) != 0 ? Meidfaktor : 1f));
			var straße = straßenVon.Count;
			straßenVon.Add(von); straßenNach.Add(nach);
			straßenLaenge.Add(laenge); straßenStadt.Add(wartet);
			straßenkanten.Add((von, nach, laenge, schnell, straße, typ));
		}
		// Node lists of all enabled parts, including those with negative type. The latter get
		// straight-line edges but no position, grid entry or lookup.
		var bauteilKnoten = new List<(int[] verweise, int gehoert, byte anfang)>();
		for (var id = leser.ReadInt32(); id > 0; id--)
		{
			// Each part starts with a byte count of node references.
			var verbunden = Enumerable.Range(0, leser.ReadByte()).Select(_ => leser.ReadInt32()).ToArray();
			leser.ReadBoolean();
			leser.ReadInt32();
			var archiv = leser.ReadByte();
			var waechterNummer = leser.ReadByte();
			var lage = (typ: leser.ReadInt32(), x: leser.ReadSingle(), z: leser.ReadSingle(),
				cos: leser.ReadSingle(), sin: leser.ReadSingle());
			var anfang = leser.ReadByte();
			if (!Freigegeben(archiv, waechterNummer)) continue;
			// Only parts with a type enter the part grid, the node-to-part lookup and
			// _bauteilknoten, always with the same index.
			if (lage.typ >= 0)
			{
				Liste(_bauteilraster, Zelle(lage.x), Zelle(lage.z)).Add(_bauteile.Count);
				foreach (var knoten in verbunden)
				{
					if (!_bauteileAmKnoten.TryGetValue(knoten, out var amKnoten))
						_bauteileAmKnoten[knoten] = amKnoten = [];
					amKnoten.Add(_bauteile.Count);
				}
				_bauteilknoten.Add((verbunden, anfang));
				_bauteile.Add(lage);
			}
			// Kept for edge building after the part geometry table has been read later in the
			// stream.
			bauteilKnoten.Add((verbunden, lage.typ, anfang));
		}
		var orte = new List<Netzort>();
		for (var id = leser.ReadInt32(); id > 0; id--)
		{
			var art = (Ortsart)leser.ReadByte();
			var name = leser.ReadString();
			var stadt = leser.ReadString();
			var x = leser.ReadSingle(); var z = leser.ReadSingle();
			var archiv = leser.ReadByte();
			// Places are filtered by archive only; they carry no guard.
			if (archiv < archive.Length && archive[archiv])
				orte.Add(new Netzort(art, name, stadt, x, z));
		}
		// Orte must be set before ferries are read, because Hafenknoten searches it.
		Orte = orte;
		// Marks nodes used by a kept road or part so that disabled content cannot capture
		// nearest-node lookups.
		var hatLage = new bool[n];
		foreach (var strasse in straßenkanten)
			hatLage[strasse.von] = hatLage[strasse.nach] = true;
		foreach (var gehoertZu in bauteilKnoten)
			foreach (var verweis in gehoertZu.verweise)
				hatLage[verweis] = true;
		for (var i = 0; i < n; i++)
			if (hatLage[i])
				Liste(_knotenraster, Zelle(_x[i]), Zelle(_z[i])).Add(i);
		// Fähren verbinden zwei Häfen; der Kurs aus der Exportdatei hängt an der Kante.
		_faehrkurse = [];
		// Ferry records are read fully before filtering so that the stream stays aligned.
		for (var id = leser.ReadInt32(); id > 0; id--)
		{
			var vonHafen = leser.ReadString();
			var nachHafen = leser.ReadString();
			leser.ReadInt32();
			leser.ReadInt32();
			var gehoertZu = leser.ReadString();
			var kurs = Enumerable.Range(0, leser.ReadByte())
				.Select(_ => new Wegpunkt(leser.ReadSingle(), leser.ReadSingle())).ToList();
			// Ferries are enabled by archive name, not by index or guard.
			if (!Archiv(gehoertZu)) continue;
			var von = Hafenknoten(vonHafen);
			var nach = Hafenknoten(nachHafen);
			// A ferry is dropped if either port name has no matching place or no node lies near
			// it.
			if (von < 0 || nach < 0) continue;
			var meter = Abstand(von, nach) * Faehrfaktor + Faehraufschlag;
			// Courses are stored as a forward and reversed pair; the return edge points at the
			// reversed copy.
			var kurs0 = _faehrkurse.Count;
			_faehrkurse.Add(kurs);
			_faehrkurse.Add(Enumerable.Reverse(kurs).ToList());
			kanten.Add((von, nach, meter, meter, -1, kurs0));
			kanten.Add((nach, von, meter, meter, -1, kurs0 + 1));
		}
		// Spurprofil je Straßenart: Spurenzahl je Seite, Mittelabstand, Spurbreiten,
		// Randstreifen und Spurart.
		var archivTypen = leser.ReadInt32();
		_spurenLinks = new byte[archivTypen]; _spurenRechts = new byte[archivTypen];
		_mittelabstand = new float[archivTypen];
		_breiteLinks = new float[archivTypen]; _breiteRechts = new float[archivTypen];
		_randLinks = new float[archivTypen]; _randRechts = new float[archivTypen];
		_spurart = new byte[archivTypen];
		// Each profile stores lanes left and right, median distance, lane widths per side,
		// shoulders per side and lane type.
		for (var i = 0; i < archivTypen; i++)
		{
			_spurenLinks[i] = leser.ReadByte(); _spurenRechts[i] = leser.ReadByte();
			_mittelabstand[i] = leser.ReadSingle();
			_breiteLinks[i] = leser.ReadSingle(); _breiteRechts[i] = leser.ReadSingle();
			_randLinks[i] = leser.ReadSingle(); _randRechts[i] = leser.ReadSingle();
			_spurart[i] = leser.ReadByte();
		}
		// Part geometry table indexed by part type, holding roundabout flag, local line pieces and
		// lane paths keyed by slot pair.
		for (var id = leser.ReadInt32(); id > 0; id--)
		{
			_kreis.Add(leser.ReadBoolean());
			var linien = new (byte art, float[] punkte)[leser.ReadInt32()];
			for (var i = 0; i < linien.Length; i++)
			{
				var art = leser.ReadByte();
				// Point counts are stored as pairs, so the array holds x and z interleaved.
				var punkte = new float[leser.ReadUInt16() * 2];
				for (var j = 0; j < punkte.Length; j++)
					punkte[j] = leser.ReadSingle();
				linien[i] = (art, punkte);
			}
			_bauteillinien.Add(linien);
			var wege = new Dictionary<(byte, byte), float[]>();
			for (var anzahl = leser.ReadInt32(); anzahl > 0; anzahl--)
			{
				var von = leser.ReadByte();
				var nach = leser.ReadByte();
				var punkte = new float[leser.ReadUInt16() * 2];
				for (var i = 0; i < punkte.Length; i++)
					punkte[i] = leser.ReadSingle();
				wege[(von, nach)] = punkte;
			}
			_bauteilwege.Add(wege);
		}
		// Road edges follow the profile: right lanes allow travel from von to nach, left lanes
		// allow the reverse. A road with no lanes on either side, or no profile, gets both
		// directions.
		foreach (var (von, nach, laenge, schnell, straße, typ) in straßenkanten)
		{
			var links = typ < _spurenLinks.Length ? _spurenLinks[typ] : (byte)0;
			var rechts = typ < _spurenRechts.Length ? _spurenRechts[typ] : (byte)0;
			var einbahn = links + rechts == 0;
			if (rechts > 0 | einbahn) kanten.Add((von, nach, laenge, schnell, straße, -1));
			if (links > 0 | einbahn) kanten.Add((nach, von, laenge, schnell, straße, -1));
		}
		foreach (var gehoertZu in bauteilKnoten)
		{
			var k = gehoertZu.verweise;
			// Types outside the geometry table, including negative ones, have no lane paths.
			var wege = gehoertZu.gehoert is >= 0 && gehoertZu.gehoert < _bauteilwege.Count ? _bauteilwege[gehoertZu.gehoert] : null;
			// Every ordered pair of distinct nodes of a part is considered.
			for (var a = 0; a < k.Length; a++)
			for (var b = 0; b < k.Length; b++)
			{
				if (a == b) continue;
				// Mit Spurwegen des Bauteils zählt deren Länge; ohne sie die Luftlinie mit Aufschlag.
				float überlauf;
				if (wege is { Count: > 0 })
				{
					// Slots are rotated by the part's start offset. Example: 4 nodes, anfang 1, a
					// = 3, b = 0 gives key (0, 1). A missing key means the part has no path for
					// that pair, and no edge is added.
					if (!wege.TryGetValue(((byte)((a + gehoertZu.anfang) % k.Length), (byte)((b + gehoertZu.anfang) % k.Length)), out var lauf)) continue;
					überlauf = Weglaenge(lauf);
				}
				else überlauf = Abstand(k[a], k[b]) * Kreuzungsfaktor;
				// Junction edges have the same cost in both route modes.
				kanten.Add((k[a], k[b], überlauf, überlauf, -1, -1));
			}
		}
		// Sorting by source node lets each node's edges form one contiguous block.
		kanten.Sort((links, rechts) => links.von.CompareTo(rechts.von));
		_anfang = new int[n + 1];
		_ziel = new int[kanten.Count]; _meter = new float[kanten.Count]; _schnell = new float[kanten.Count];
		_strasse = new int[kanten.Count]; _faehre = new int[kanten.Count];
		for (var i = 0; i < kanten.Count; i++)
		{
			// Counts land one slot ahead. Example: edges from nodes 0, 0 and 2 give counts [0, 2,
			// 0, 1].
			_anfang[kanten[i].von + 1]++;
			(_ziel[i], _meter[i], _schnell[i], _strasse[i], _faehre[i]) =
				(kanten[i].nach, kanten[i].meter, kanten[i].schnell, kanten[i].strasse, kanten[i].faehre);
		}
		// The prefix sum turns those counts into block starts: [0, 2, 2, 3].
		for (var i = 0; i < n; i++)
			_anfang[i + 1] += _anfang[i];
		_von = [.. straßenVon];
		_nach = [.. straßenNach];
		_laenge = [.. straßenLaenge];
		_stadt = [.. straßenStadt];
		_typ = [.. straßenTyp];
		// Each road is gridded only by its midpoint, so grid queries pad their search by one extra
		// cell.
		for (var i = 0; i < _von.Length; i++)
		{
			var mitte = (_x[_von[i]] + _x[_nach[i]]) / 2;
			var z = (_z[_von[i]] + _z[_nach[i]]) / 2;
			Liste(_strassenraster, Zelle(mitte), Zelle(z)).Add(i);
		}
	}
	/// <summary>
	/// Ferry courses in pairs, forward at an even index and reversed at the next; edges refer to
	/// them through _faehre.
	/// </summary>
	private readonly List<IReadOnlyList<Wegpunkt>> _faehrkurse;

	/// <summary>Mindestspurenzahl für eine Autobahn.</summary>
	public const int MindestspurenAutobahn = 2;

	/// <summary>
	/// Cache of places with a non-empty city, filled on the first Linksverkehr call.
	/// </summary>
	private Netzort[]? _staedte;

	/// <summary>Der Knoten nächst dem Fährhafen dieses Namens; -1, wenn es ihn nicht gibt.</summary>
	private int Hafenknoten(string hafen)
	{
		// Takes the first ferry-port place with this exact name, then snaps it to the nearest
		// gridded node.
		var ort = Orte.FirstOrDefault(o => o.Art == Ortsart.Faehrhafen && o.Name == hafen);
		return ort is not null ? Naechster(ort.X, ort.Z) : -1;
	}

	/// <summary>Der Knoten zu einer Kennung der Exportdatei; -1, wenn sie fehlt.</summary>
	public int Knoten(ulong kennung) => _kennungen.TryGetValue(kennung, out var knoten) ? knoten : -1;

	public Wegpunkt Lage(int knoten) => new(_x[knoten], _z[knoten]);

	/// <summary>Der Linienzug durch eine Knotenfolge: Straßen auf ihrer Fahrspur, Bauteile
	/// auf ihrem Spurweg, angeglichen an die benachbarten Straßenstücke.</summary>
	public IReadOnlyList<Wegpunkt> Linie(IReadOnlyList<int> knoten)
	{
		// An empty sequence yields an empty list, because the loops below do not run.
		if (knoten.Count == 1)
			return [Lage(knoten[0])];
		var stuecke = new List<(Wegpunkt[] punkte, bool bauteil)>();
		for (var i = 1; i < knoten.Count; i++)
		{
			var von = knoten[i - 1]; var nach = knoten[i];
			// Only a road edge in this travel direction counts; otherwise the pair is drawn as a
			// part path.
			var strasse = Strasse(von, nach);
			if (strasse >= 0)
			{
				var mitte = Kurve(von, nach, _laenge[strasse]).ToList();
				// The offset moves the line onto the lane for this direction and is negated under
				// left-hand traffic, judged by the nearest city to the start node.
				var versatz = Fahrspurversatz(strasse, _von[strasse] == von);
				if (versatz != 0 && Linksverkehr(_x[von], _z[von]))
					versatz = -versatz;
				stuecke.Add((versatz == 0 ? mitte.ToArray() : Versetzte(mitte, versatz), false));
			}
			else
			{
				var weg = Bauteilweg(von, nach);
				// Without a known part path, the piece is a straight segment between the two
				// nodes.
				stuecke.Add((weg.Length >= 2 ? weg : new[] { Lage(von), Lage(nach) }, true));
			}
		}
		// Part pieces are bent so that they start and end exactly on the neighbouring road pieces'
		// lane ends, or on the node positions when no road is adjacent.
		for (var i = 0; i < stuecke.Count; i++)
		{
			if (!stuecke[i].bauteil) continue;
			var anfang = i > 0 && !stuecke[i - 1].bauteil ? stuecke[i - 1].punkte[^1] : Lage(knoten[i]);
			var ende = i + 1 < stuecke.Count && !stuecke[i + 1].bauteil ? stuecke[i + 1].punkte[0] : Lage(knoten[i + 1]);
			stuecke[i] = (AnKnoten(stuecke[i].punkte, anfang, ende), true);
		}
		var linie = new List<Wegpunkt>();
		foreach (var (punkte, _) in stuecke)
			linie.AddRange(linie.Count > 0 ? punkte.Skip(1) : punkte);
		return linie;
	}

	/// <summary>Die Straßenklasse der Verbindung zweier Knoten in Fahrtrichtung.</summary>
	public Strassenklasse Klasse(int von, int nach)
	{
		// Returns Keine for part and ferry connections and for directions a one-way road does not
		// allow.
		var strasse = Strasse(von, nach);
		if (strasse < 0) return Strassenklasse.Keine;
		if (_stadt[strasse]) return Strassenklasse.Stadt;
		var profil = _typ[strasse];
		if (profil >= _spurenLinks.Length) return Strassenklasse.Landstrasse;
		var links = _spurenLinks[profil];
		var rechts = _spurenRechts[profil];
		// One-way means exactly one side has lanes. Example: left 0, right 1 gives one-way with 1
		// lane, which is Rampe. Two-way roads use the lanes of the travel side, right when driving
		// from the road's von node.
		var einbahn = (links == 0) != (rechts == 0);
		var spuren = einbahn ? Math.Max(links, rechts) : _von[strasse] == von ? rechts : links;
		return Klasse(_spurart[profil], spuren, einbahn);
	}

	public static Strassenklasse Klasse(byte spurart, int spuren, bool einbahn)
	{
		// Checks are ordered. Example: lane type 3 with 2 lanes gives Autobahn even if one-way,
		// while type 3 with 1 lane falls through to the next checks.
		if (spurart == Autobahnspur && spuren >= MindestspurenAutobahn) return Strassenklasse.Autobahn;
		if (einbahn && spuren == 1) return Strassenklasse.Rampe;
		if (spurart == Schnellspur || spuren >= 2) return Strassenklasse.Schnellstrasse;
		return Strassenklasse.Landstrasse;
	}

	/// <summary>Abstand der Fahrspurmitte von der Straßenmitte; 0 ohne Gegenverkehr.</summary>
	private float Fahrspurversatz(int strasse, bool vorwaerts)
	{
		// Two-way roads only; a missing profile or a one-sided one gives 0.
		var profil = _typ[strasse];
		if (profil >= _spurenLinks.Length) return 0;
		var links = _spurenLinks[profil];
		var rechts = _spurenRechts[profil];
		if (links == 0 || rechts == 0) return 0;
		var spuren = vorwaerts ? rechts : links;
		var breite = vorwaerts ? _breiteRechts[profil] : _breiteLinks[profil];
		// Centre of the lanes on the travel side. Example: median 2 m and 2 lanes of 4.5 m give 1
		// + 4.5 = 5.5 m.
		return _mittelabstand[profil] / 2 + spuren * breite / 2;
	}

	/// <summary>Ob an einem Punkt links gefahren wird; maßgeblich ist die nächste Stadt.</summary>
	public bool Linksverkehr(float x, float z)
	{
		// The city list is built once, and Orte does not change after construction.
		_staedte ??= Orte.Where(ort => ort.Stadt.Length > 0).ToArray();
		Netzort? naechste = null;
		var bester = float.MaxValue;
		foreach (var ort in _staedte)
		{
			var abstand = Quadrat(ort.X - x) + Quadrat(ort.Z - z);
			if (abstand < bester) { bester = abstand; naechste = ort; }
		}
		// Without any city place the answer is false; the name check ignores case.
		return naechste is not null && Linksverkehrsstaedte.Contains(naechste.Stadt);
	}

	private static Wegpunkt[] Versetzte(List<Wegpunkt> mitte, float abstand)
	{
		// Converts the flat offset array from Versetzt back into points, so its 0.1 m rounding
		// carries over.
		var punkte = Versetzt(mitte, abstand);
		var ergebnis = new Wegpunkt[mitte.Count];
		for (var i = 0; i < ergebnis.Length; i++)
			ergebnis[i] = new Wegpunkt(punkte[i * 2], punkte[i * 2 + 1]);
		return ergebnis;
	}

	/// <summary>Die wievielte Ausfahrt eines Kreisverkehrs von <paramref name="ein"/> nach
	/// <paramref name="aus"/> führt; 0, wenn dort kein Kreisverkehr liegt.</summary>
	public int Kreisausfahrt(int ein, int aus)
	{
		// Only parts at the entry node are considered, and the first roundabout part holding both
		// nodes decides the result.
		if (!_bauteileAmKnoten.TryGetValue(ein, out var bauteile)) return 0;
		foreach (var bauteil in bauteile)
		{
			var (knoten, _) = _bauteilknoten[bauteil];
			var typ = _bauteile[bauteil].typ;
			if (typ >= _kreis.Count || !_kreis[typ]) continue;
			var einIndex = Array.IndexOf(knoten, ein);
			var ausIndex = Array.IndexOf(knoten, aus);
			if (einIndex < 0 || ausIndex < 0 || einIndex == ausIndex) continue;
			// Paths from the entry to every other node of the part, kept if they have at least two
			// points.
			var wege = knoten.Where(k => k != ein)
				.Select(k => (k, weg: Bauteilweg(ein, k)))
				.Where(w => w.weg.Length >= 2).ToList();
			if (!wege.Any(w => w.k == aus)) return 0;
			var punkte = wege.SelectMany(w => w.weg).ToList();
			// The roundabout centre is estimated as the mean of all path points.
			var mitteX = punkte.Average(p => p.X);
			var mitteZ = punkte.Average(p => p.Z);
			var umlaeufe = wege.Select(w => (w.k, umlauf: Umlauf(w.weg, mitteX, mitteZ))).ToList();
			// The direction of travel is the sign of the summed swept angles; no net turn yields
			// 0.
			var drehung = Math.Sign(umlaeufe.Sum(w => w.umlauf));
			if (drehung == 0) return 0;
			var ziel = umlaeufe.First(w => w.k == aus).umlauf * drehung;
			// Counts exits swept no further than the target, the target included, so the nearest
			// exit is 1. Example: sweeps of 90°, 180° and 270° with the target at 180° give 2.
			return umlaeufe.Count(w => w.umlauf * drehung <= ziel);
		}
		return 0;
	}

	/// <summary>Der Winkel, den ein Weg um einen Mittelpunkt überstreicht, im Bogenmaß.</summary>
	private static double Umlauf(Wegpunkt[] weg, double mitteX, double mitteZ)
	{
		var summe = 0d;
		for (var i = 1; i < weg.Length; i++)
		{
			// Each step's angle change is wrapped into [-π, π]. Example: from 350° to 10° the raw
			// -340° becomes +20°.
			var winkel = Math.Atan2(weg[i].Z - mitteZ, weg[i].X - mitteX) - Math.Atan2(weg[i - 1].Z - mitteZ, weg[i - 1].X - mitteX);
			while (winkel > Math.PI) winkel -= 2 * Math.PI;
			while (winkel < -Math.PI) winkel += 2 * Math.PI;
			summe += winkel;
		}
		return summe;
	}

	/// <summary>Der Spurweg eines Bauteils zwischen zwei seiner Knoten in Weltkoordinaten;
	/// leer, wenn keiner bekannt ist.</summary>
	private Wegpunkt[] Bauteilweg(int von, int nach)
	{
		if (!_bauteileAmKnoten.TryGetValue(von, out var bauteile)) return [];
		foreach (var bauteil in bauteile)
		{
			// Slot rotation matches the edge building in the constructor, so paths found here
			// agree with the junction edges.
			var (knoten, anfang) = _bauteilknoten[bauteil];
			var a = Array.IndexOf(knoten, von);
			var b = Array.IndexOf(knoten, nach);
			if (a < 0 || b < 0) continue;
			var (typ, x, z, cos, sin) = _bauteile[bauteil];
			if (typ >= _bauteilwege.Count) continue;
			// A part lacking this slot pair is skipped and the next part at the node is tried.
			if (!_bauteilwege[typ].TryGetValue(((byte)((a + anfang) % knoten.Length), (byte)((b + anfang) % knoten.Length)), out var lauf)) continue;
			var punkte = new Wegpunkt[lauf.Length / 2];
			// A path with fewer than two points ends the search with an empty result instead of
			// trying further parts.
			if (punkte.Length < 2) return [];
			for (var i = 0; i < punkte.Length; i++)
				punkte[i] = new Wegpunkt(x + cos * lauf[i * 2] - sin * lauf[i * 2 + 1], z + sin * lauf[i * 2] + cos * lauf[i * 2 + 1]);
			return punkte;
		}
		return [];
	}

	/// <summary>Verschiebt einen Weg so, dass er in den gegebenen Punkten anfängt und endet;
	/// der Versatz verteilt sich nach der zurückgelegten Länge.</summary>
	private static Wegpunkt[] AnKnoten(Wegpunkt[] weg, Wegpunkt anfang, Wegpunkt ende)
	{
		var strecke = new float[weg.Length];
		for (var i = 1; i < weg.Length; i++)
			strecke[i] = strecke[i - 1] + MathF.Sqrt(Quadrat(weg[i].X - weg[i - 1].X) + Quadrat(weg[i].Z - weg[i - 1].Z));
		// The lower bound keeps a zero-length path from dividing by zero.
		var gesamt = Math.Max(strecke[^1], 0.01f);
		var (anfangX, anfangZ) = (anfang.X - weg[0].X, anfang.Z - weg[0].Z);
		var (endeX, endeZ) = (ende.X - weg[^1].X, ende.Z - weg[^1].Z);
		var ergebnis = new Wegpunkt[weg.Length];
		for (var i = 0; i < weg.Length; i++)
		{
			// The start shift fades out and the end shift fades in along the path. Example: on a
			// 10 m path with start shift (1, 0) and end shift (0, 2), the point at 5 m moves by
			// (0.5, 1).
			var anteil = strecke[i] / gesamt;
			ergebnis[i] = new Wegpunkt(weg[i].X + anfangX * (1 - anteil) + endeX * anteil,
				weg[i].Z + anfangZ * (1 - anteil) + endeZ * anteil);
		}
		return ergebnis;
	}

	private int Strasse(int von, int nach)
	{
		// Scans only the source node's edge block and skips part and ferry edges.
		for (var k = _anfang[von]; k < _anfang[von + 1]; k++)
			if (_ziel[k] == nach && _strasse[k] >= 0)
				return _strasse[k];
		return -1;
	}

	/// <summary>
	/// A null city matches any city; the first match in stored order wins.
	/// </summary>
	public Netzort? Ort(Ortsart art, string name, string? stadt = null) =>
		Orte.FirstOrDefault(o => o.Art == art && o.Name == name && (stadt is null || o.Stadt == stadt));

	public bool AmBauteil(int knoten) => _bauteileAmKnoten.ContainsKey(knoten);

	/// <summary>Der nächste Knoten mit Lage, gesucht in Ringen von Rasterzellen; -1 ohne Treffer.</summary>
	public int Naechster(float x, float z)
	{
		var mitteX = Zelle(x);
		var mitteZ = Zelle(z);
		var bester = -1;
		var abstand = float.MaxValue;
		// Rings are square shells of cells at Chebyshev distance ring from the centre cell,
		// searched out to ring 39, about 19.5 km.
		for (var ring = 0; ring < 40; ring++)
		{
			for (var zx = mitteX - ring; zx <= mitteX + ring; zx++)
			for (var zz = mitteZ - ring; zz <= mitteZ + ring; zz++)
			{
				if (Math.Max(Math.Abs(zx - mitteX), Math.Abs(zz - mitteZ)) != ring) continue;
				if (!_knotenraster.TryGetValue((zx, zz), out var knoten)) continue;
				foreach (var k in knoten)
				{
					var d = Quadrat(_x[k] - x) + Quadrat(_z[k] - z);
					if (d < abstand) { abstand = d; bester = k; }
				}
			}
			// Nodes in outer rings lie at least ring × 500 m away, so a closer find is final.
			// Example: a node 300 m away is found in ring 0, but the search only returns it after
			// ring 1.
			if (bester >= 0 && MathF.Sqrt(abstand) < ring * Rasterweite)
				return bester;
		}
		return bester;
	}

	/// <summary>Der kürzeste oder schnellste Weg zwischen den nächsten Knoten zweier Punkte (A*-Suche).</summary>
	public Weg? Suche(float vonX, float vonZ, float nachX, float nachZ, Wegart art = Wegart.Schnell)
	{
		var start = Naechster(vonX, vonZ);
		var ziel = Naechster(nachX, nachZ);
		// The straight-line distance to the target is used as the A* estimate; it is captured
		// before the -1 check but called only after it.
		float Rest(int knoten) => MathF.Sqrt(Quadrat(_x[knoten] - _x[ziel]) + Quadrat(_z[knoten] - _z[ziel]));
		if (start < 0 || ziel < 0) return null;
		var entfernung = new float[_x.Length];
		Array.Fill(entfernung, float.PositiveInfinity);
		var kante = new int[_x.Length]; Array.Fill(kante, -1);
		var schlange = new PriorityQueue<int, float>();
		entfernung[start] = 0;
		schlange.Enqueue(start, Rest(start));
		// Entries are never updated in place, so one node may sit in the queue several times.
		while (schlange.TryDequeue(out var knoten, out var prioritaet))
		{
			// The search stops once the target is dequeued.
			if (knoten == ziel) break;
			// Skips entries superseded by a cheaper path; the 0.5 margin absorbs float rounding.
			if (prioritaet > entfernung[knoten] + Rest(knoten) + 0.5f) continue;
			for (var k = _anfang[knoten]; k < _anfang[knoten + 1]; k++)
			{
				// Fast mode uses the weighted costs and short mode the plain lengths; the returned
				// distance below always sums plain lengths.
				var neu = entfernung[knoten] + (art == Wegart.Schnell ? _schnell[k] : _meter[k]);
				var ziel2 = _ziel[k];
				if (neu >= entfernung[ziel2]) continue;
				entfernung[ziel2] = neu;
				kante[ziel2] = k;
				schlange.Enqueue(ziel2, neu + Rest(ziel2));
			}
		}
		// When start and target coincide, the route is that single node.
		if (start != ziel && kante[ziel] < 0) return null;
		var kanten = new List<int>();
		// Each edge leads back to its source node, recovered from the edge index alone.
		for (var i = ziel; i != start; i = Herkunft(kante[i]))
			kanten.Add(kante[i]);
		kanten.Reverse();
		var punkte = new List<Wegpunkt> { new(_x[start], _z[start]) };
		var knoten2 = new List<int> { start };
		double meter = 0; bool faehre = false;
		foreach (var k in kanten)
		{
			var von = knoten2[^1]; var nach = _ziel[k];
			meter += _meter[k];
			// Ferry edges add their stored course; road edges add the curve without its first
			// point, since that point is already present.
			if (_faehre[k] >= 0) { faehre = true; punkte.AddRange(_faehrkurse[_faehre[k]]); }
			else if (_strasse[k] >= 0) punkte.AddRange(Kurve(von, nach, _laenge[_strasse[k]]).Skip(1));
			punkte.Add(new Wegpunkt(_x[nach], _z[nach]));
			knoten2.Add(nach);
		}
		return new Weg(punkte, knoten2, meter, faehre);
	}

	private int Herkunft(int kante)
	{
		// Binary search keeping _anfang[a] <= kante < _anfang[b]. The result is the one node whose
		// edge block holds the edge; nodes with empty blocks can never satisfy both bounds.
		int a = 0, b = _anfang.Length - 1;
		while (b - a > 1) { var m = (a + b) / 2; if (_anfang[m] <= kante) a = m; else b = m; }
		return a;
	}

	/// <summary>Die Straßen in den Rasterzellen um einen Punkt, mit ihren Endtangenten.</summary>
	public IEnumerable<Strassenstueck> StrassenUm(float x, float z, float umkreis)
	{
		// Covers the radius plus one cell. Example: a 600 m radius gives 3 cells on each side, a
		// 7×7 block. Roads are not filtered by distance here.
		var zellen = (int)Math.Ceiling(umkreis / Rasterweite) + 1;
		for (int zx = Zelle(x) - zellen, mitteX = Zelle(x); zx <= mitteX + zellen; zx++)
		for (int zz = Zelle(z) - zellen, mitteZ = Zelle(z); zz <= mitteZ + zellen; zz++)
		{
			if (!_strassenraster.TryGetValue((zx, zz), out var strassen)) continue;
			foreach (var i in strassen)
			{
				var von = _von[i]; var nach = _nach[i];
				var (ax, az) = Tangente(von, nach, _laenge[i]);
				// The end tangent is negated so that both tangents point in the direction from von
				// to nach.
				var (e, z2) = Tangente(nach, von, _laenge[i]);
				yield return new Strassenstueck(_x[von], _z[von], _x[nach], _z[nach], ax, az, -e, -z2, _stadt[i]);
			}
		}
	}

	/// <summary>Fahrbahnlinien um einen Punkt: je Straße mit Spurprofil Asphaltband, Ränder,
	/// Spurlinien und Mittellinie, dazu die Linien der Bauteile. Gleichartige Stücke werden
	/// an gemeinsamen Endpunkten verbunden.</summary>
	public IReadOnlyList<Kartenlinie> Fahrbahnen(float x, float z, float umkreis)
	{
		var linien = new List<Kartenlinie>();
		var zellen = (int)Math.Ceiling(umkreis / Rasterweite) + 1;
		for (int zx = Zelle(x) - zellen, mitteX = Zelle(x); zx <= mitteX + zellen; zx++)
		for (int zz = Zelle(z) - zellen, mitteZ = Zelle(z); zz <= mitteZ + zellen; zz++)
		{
			if (!_strassenraster.TryGetValue((zx, zz), out var strassen)) continue;
			foreach (var i in strassen)
			{
				var von = _von[i]; var nach = _nach[i];
				// Roads are kept only if their midpoint lies within the radius.
				if (Quadrat((_x[von] + _x[nach]) / 2 - x) + Quadrat((_z[von] + _z[nach]) / 2 - z) > umkreis * umkreis)
					continue;
				var profilTyp = _typ[i];
				// Roads without a profile or with no lanes are not drawn here.
				if (profilTyp >= _spurenLinks.Length) continue;
				var spurenLinks = _spurenLinks[profilTyp];
				var spurenRechts = _spurenRechts[profilTyp];
				if (spurenLinks + spurenRechts == 0) continue;	// Modellgeometrie ohne Regelweg
				// Step count follows length, clamped to 2 through 32. Example: 100 m gives 12
				// steps and 10 m gives 2.
				var mitte = Kurve(von, nach, _laenge[i], Math.Clamp((int)(_laenge[i] / Kurvenschritte), 2, 32))
					.ToList();
				if (spurenLinks > 0 && spurenRechts > 0)
				{
					var abstand = _mittelabstand[profilTyp] / 2;
					// With at least 0.5 m between the carriageways each band gets an inner edge
					// line; otherwise one shared centre line is drawn.
					var mittelArt = abstand >= 0.5f ? "rand" : "mitte";
					Band(linien, mitte, abstand, spurenRechts, _breiteRechts[profilTyp], 0f, _randRechts[profilTyp], beideKanten: abstand >= 0.5f);
					// The left band runs along the reversed centre line, so it mirrors the right
					// band: its inner edge lies at the median and its outer edge at the road
					// side. Shoulders are therefore added on the outer sides only.
					Band(linien, Enumerable.Reverse(mitte).ToList(), abstand, spurenLinks, _breiteLinks[profilTyp], 0f, _randLinks[profilTyp], beideKanten: abstand >= 0.5f);
					if (mittelArt == "mitte")
						linien.Add(new("mitte", 0, Versetzt(mitte, 0)));
				}
				else
				{
					// Einbahnstraßen: ein Band mittig über die Straße.
					var spuren = Math.Max(spurenLinks, spurenRechts);
					// The band is centred on the road line by starting at minus half its total
					// width, with shoulders on both sides.
					var breite = spurenRechts > 0 ? _breiteRechts[profilTyp] : _breiteLinks[profilTyp];
					Band(linien, mitte, -spuren * breite / 2, spuren, breite,
						_randLinks[profilTyp], _randRechts[profilTyp], beideKanten: true);
				}
			}
		}
		// Linien der Bauteile, gedreht und verschoben an ihre Lage.
		for (int zx = Zelle(x) - zellen, mitteX = Zelle(x); zx <= mitteX + zellen; zx++)
		for (int zz = Zelle(z) - zellen, mitteZ = Zelle(z); zz <= mitteZ + zellen; zz++)
		{
			// Parts are gridded by origin, and their lines are kept only if that origin lies
			// within the radius.
			if (!_bauteilraster.TryGetValue((zx, zz), out var stücke)) continue;
			foreach (var stück in stücke)
			{
				var (typ, tx, tz, d, e) = _bauteile[stück];
				// Gesperrte Archive wurden bereits beim Lesen der Knoteneinträge entfernt.
				if (Quadrat(tx - x) + Quadrat(tz - z) > umkreis * umkreis) continue;
				if (typ >= _bauteillinien.Count) continue;
				foreach (var (bauteilArt, rohPunkte) in _bauteillinien[typ])
				{
					var punkte = new float[rohPunkte.Length];
					for (var p = 0; p + 1 < rohPunkte.Length; p += 2)
					{
						// Rotation and offset match Bauteilweg, with results rounded to 0.1 m like
						// the road lines so that endpoints can match in Verbinde.
						punkte[p] = MathF.Round(tx + d * rohPunkte[p] - e * rohPunkte[p + 1], 1);
						punkte[p + 1] = MathF.Round(tz + e * rohPunkte[p] + d * rohPunkte[p + 1], 1);
					}
					linien.Add(bauteilArt switch
					{
						1 => new("bahn", Bauteilspur, punkte),
						3 => new("spur", 0, punkte),
						4 => new("mitte", 0, punkte),
						_ => new("rand", 0, punkte),
					});
				}
			}
		}
		// Road and part lines go through the same joining step.
		return Verbinde(linien);
	}

	/// <summary>Linienstücke gleicher Art und Breite knoten an Endpunkten an, die bis
	/// auf 0,1 m zusammenfallen. Wo keine zwei in einem Eckpunkt enden, bleibt das
	/// Stück unverändert.</summary>
	public static IReadOnlyList<Kartenlinie> Verbinde(IEnumerable<Kartenlinie> linien)
	{
		var ergebnis = new List<Kartenlinie>();
		// Lines with fewer than two points are dropped, and only lines of the same kind and width
		// rounded to 0.1 m are joined.
		foreach (var gruppe in linien.Where(linie => linie.Punkte.Length >= 4).GroupBy(linie => (linie.Art, MathF.Round(linie.Breite, 1))))
		{
			var stuecke = gruppe.Select(linie => new List<float>(linie.Punkte)).ToList();
			// Each piece is used once; it becomes either the seed of a chain or part of another
			// chain.
			var frei = Enumerable.Repeat(true, stuecke.Count).ToArray();
			var enden = new Dictionary<(int, int), List<int>>();
			for (var s = 0; s < stuecke.Count; s++)
			{
				// Both ends of every piece are indexed, so a piece can be attached from either
				// end.
				Merke(enden, Ende(stuecke[s], true), s);
				Merke(enden, Ende(stuecke[s], false), s);
			}
			for (var s = 0; s < stuecke.Count; s++)
			{
				if (!frei[s]) continue;
				frei[s] = false;
				var zug = stuecke[s];
				// The seed grows first at its end and then at its start; a closed ring stops once
				// no free piece is left at its end.
				Haenge(zug, stuecke, frei, enden, true);
				Haenge(zug, stuecke, frei, enden, false);
				ergebnis.Add(new(gruppe.Key.Art, gruppe.Key.Item2, [.. zug]));
			}
		}
		return ergebnis;
	}

	/// <summary>Verbindungsstelle eines Punktzugs im 0,1-m-Raster.</summary>
	private static (int x, int z) Ende(List<float> punkte, bool vorne) =>
		vorne ? ((int)MathF.Round(punkte[0] * 10), (int)MathF.Round(punkte[1] * 10))
			: ((int)MathF.Round(punkte[^2] * 10), (int)MathF.Round(punkte[^1] * 10));

	private static void Merke(Dictionary<(int, int), List<int>> enden, (int x, int z) stelle, int nummer)
	{
		if (!enden.TryGetValue(stelle, out var nummern)) enden[stelle] = nummern = [];
		nummern.Add(nummer);
	}

	private static void Haenge(List<float> zug, List<List<float>> stuecke, bool[] frei, Dictionary<(int, int), List<int>> enden, bool hinten)
	{
		// Repeatedly takes the first free piece touching the chain's end when extending at the
		// back, or its start when extending at the front.
		while (enden.TryGetValue(Ende(zug, !hinten), out var nummern)
			&& nummern.FirstOrDefault(n => frei[n], -1) is var nummer && nummer >= 0)
		{
			frei[nummer] = false;
			var stueck = stuecke[nummer];
			// The piece is reversed when its matching end faces the wrong way, and the shared
			// point is added only once.
			var vorneFassend = Ende(stueck, true) == Ende(zug, !hinten);
			if (hinten != vorneFassend) stueck = Umgedreht(stueck);
			if (hinten)
				zug.AddRange(stueck.Skip(2));
			else
				zug.InsertRange(0, stueck.Take(stueck.Count - 2));
		}
	}

	private static List<float> Umgedreht(List<float> punkte)
	{
		var ergebnis = new List<float>(punkte.Count);
		// Walks the flat array backwards by pairs, keeping each x before its z.
		for (var i = punkte.Count - 2; i >= 0; i -= 2)
		{
			ergebnis.Add(punkte[i]); ergebnis.Add(punkte[i + 1]);
		}
		return ergebnis;
	}

	/// <summary>Ein Fahrbahnband seitlich zur Mittellinie: Asphalt samt Randstreifen, äußere
	/// Kante, auf Wunsch die innere Kante und die Linien zwischen den Spuren.</summary>
	private static void Band(List<Kartenlinie> linien, List<Wegpunkt> mitte, float innen,
		int spuren, float breite, float randInnen, float randAussen, bool beideKanten)
	{
		// Example: inner 1 m, 2 lanes of 3.5 m and an outer shoulder of 2.5 m give an outer edge
		// at 8 m and a 9.5 m asphalt band centred at 5.75 m.
		var außen = innen + spuren * breite;
		linien.Add(new Kartenlinie("bahn", außen + randAussen - (innen - randInnen), Versetzt(mitte, (innen - randInnen + außen + randAussen) / 2)));
		linien.Add(new Kartenlinie("rand", 0, Versetzt(mitte, außen)));
		if (beideKanten) linien.Add(new Kartenlinie("rand", 0, Versetzt(mitte, innen)));
		// Lane dividers lie between lanes only, so one lane draws none.
		for (var spur = 1; spur < spuren; spur++)
			linien.Add(new Kartenlinie("spur", 0, Versetzt(mitte, innen + spur * breite)));
	}

	/// <summary>Mittellinienpunkte seitlich versetzt, senkrecht zur Richtung zwischen den
	/// Nachbarpunkten.</summary>
	private static float[] Versetzt(List<Wegpunkt> mitte, float abstand)
	{
		var punkte = new float[mitte.Count * 2];
		for (var i = 0; i < mitte.Count; i++)
		{
			// Direction comes from the neighbours on both sides, or from the point and its one
			// neighbour at the ends.
			var (vorher, nachher) = (mitte[Math.Max(0, i - 1)], mitte[Math.Min(mitte.Count - 1, i + 1)]);
			var (dx, dz) = (nachher.X - vorher.X, nachher.Z - vorher.Z);
			var laenge = MathF.Sqrt(dx * dx + dz * dz);
			// Where the neighbours coincide, the direction stays zero and the point is not moved.
			if (laenge > 0) { dx /= laenge; dz /= laenge; }
			// The offset is along (-dz, dx), so reversing the point order puts the offset on the
			// opposite side.
			punkte[i * 2] = MathF.Round(mitte[i].X - dz * abstand, 1);
			punkte[i * 2 + 1] = MathF.Round(mitte[i].Z + dx * abstand, 1);
		}
		return punkte;
	}

	/// <summary>Hermite-Kurve zwischen zwei Knoten entlang ihrer Tangenten.</summary>
	private IEnumerable<Wegpunkt> Kurve(int a, int b, float laenge) => Kurve(a, b, laenge, Kurvenschritte);

	/// <summary>
	/// Yields schritte + 1 points, starting exactly at node a and ending exactly at node b.
	/// </summary>
	private IEnumerable<Wegpunkt> Kurve(int a, int b, float laenge, int schritte)
	{
		var (t1X, t1Z) = Tangente(a, b, laenge);
		// The second tangent is taken from b towards a and then negated, so both tangents point
		// from a towards b.
		var (t2X, t2Z) = Tangente(b, a, laenge); (t2X, t2Z) = (-t2X, -t2Z);
		for (var schritt = 0; schritt <= schritte; schritt++)
		{
			var t = (float)schritt / schritte;
			var t2 = t * t; var t3 = t2 * t;
			// Standard cubic Hermite basis functions for the two positions and the two tangents.
			var f = 2 * t3 - 3 * t2 + 1; var g = t3 - 2 * t2 + t;
			var e = -2 * t3 + 3 * t2; var h = t3 - t2;
			yield return new(f * _x[a] + g * t1X + e * _x[b] + h * t2X, f * _z[a] + g * t1Z + e * _z[b] + h * t2Z);
		}
	}

	private (float x, float z) Tangente(int knoten, int gegenueber, float laenge)
	{
		var (rx, rz) = (_rx[knoten], _rz[knoten]);
		// A node's stored direction has no fixed sense; it is flipped if it points away from the
		// other node, then scaled by the road length.
		if (rx * (_x[gegenueber] - _x[knoten]) + rz * (_z[gegenueber] - _z[knoten]) < 0) { rx = -rx; rz = -rz; }
		return (rx * laenge, rz * laenge);
	}

	private float Abstand(int a, int b) => MathF.Sqrt(Quadrat(_x[a] - _x[b]) + Quadrat(_z[a] - _z[b]));

	private static float Quadrat(float wert) => wert * wert;

	/// <summary>Gesamtlänge einer Punktfolge in m; mindestens 0,1 m.</summary>
	private static float Weglaenge(float[] punkte)
	{
		var laenge = 0f;
		// Sums segment lengths over the interleaved x, z pairs.
		for (var i = 2; i + 1 < punkte.Length; i += 2)
			laenge += MathF.Sqrt(Quadrat(punkte[i] - punkte[i - 2]) + Quadrat(punkte[i + 1] - punkte[i - 1]));
		// The minimum keeps zero-length part paths from becoming free junction edges.
		return Math.Max(laenge, 0.1f);
	}

	/// <summary>Zelle des räumlichen Rasters aus 500-m-Feldern.</summary>
	private static int Zelle(float wert) => (int)MathF.Floor(wert / Rasterweite);

	private static List<int> Liste(Dictionary<(int, int), List<int>> raster, int x, int z)
	{
		// Creates an empty cell list on first use.
		if (!raster.TryGetValue((x, z), out var blatt)) raster[(x, z)] = blatt = [];
		return blatt;
	}

	/// <summary>Städte mit Linksverkehr; maßgeblich ist die Stadt, die einem Punkt am nächsten liegt.</summary>
	private static readonly HashSet<string> Linksverkehrsstaedte = new(StringComparer.OrdinalIgnoreCase)
	{
		"Aberdeen", "Birmingham", "Cambridge", "Cardiff", "Carlisle", "Dover", "Edinburgh",
		"Felixstowe", "Glasgow", "Grimsby", "Harwich", "Hull", "Liverpool", "London",
		"Manchester", "Newcastle upon Tyne", "Newcastle-upon-Tyne", "Plymouth", "Sheffield",
		"Southampton", "Swansea", "newcastle",
	};
}
