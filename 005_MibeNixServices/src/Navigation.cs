/*
 * Immutable records for navigation data: named places at X/Z positions, waypoints, routes with
 * node lists, a Meter value and MitFaehre flag, and road segments.
 */
using System.Collections.Generic;

namespace MibeNix.Services;

public sealed record Netzort( Ortsart Art, string Name, string Stadt, float X, float Z );
public sealed record Wegpunkt(float X, float Z);
public sealed record Weg( IReadOnlyList<Wegpunkt> Punkte, IReadOnlyList<int> Knoten, double Meter, bool MitFaehre );
public sealed record Strassenstueck( float X1, float Z1, float X2, float Z2, float T1X, float T1Z, float T2X, float T2Z, bool Stadt );
