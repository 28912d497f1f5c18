/*
 * Collects station-tagged event points along a Civil alignment from four sources: the sample lines
 * of its sample line groups, the PVIs of its FG profiles, its design speeds and its station
 * equations. Each source fills its own EventPoints list, with a plan location computed on the
 * alignment at offset 0. ReadEventPoints reads through the top transaction of the alignment's
 * document, so the caller must already have one open. Its finally block sorts every list by parent
 * handle and then by station. Equals compares the lists position by position and so depends on
 * that sort, while the hash uses only the list counts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil;
using IxteNor;

namespace BelretecCoordinateTransformation.Civil;

public class AlignmentEventPoints : IEquatable<AlignmentEventPoints>
{
    public EventPoints sampleLineEventPoints { get; set; }
    public EventPoints profilePVIEventPoints { get; set; }
    public EventPoints designSpeedEventPoints { get; set; }
    public EventPoints stationEquationEventPoints { get; set; }

    public void ReadEventPoints(Alignment alignment)
    {
        // The lists are replaced before the null and length checks, so a null or zero-length
        // alignment leaves four empty lists rather than points from an earlier read.
        sampleLineEventPoints = new EventPoints();
        profilePVIEventPoints = new EventPoints();
        designSpeedEventPoints = new EventPoints();
        stationEquationEventPoints = new EventPoints();

        try
        {
            if (alignment is null) return;

            var doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.GetDocument(alignment.Database);
            if (alignment.Length > 0) //Alignment is empty - no station range. e.g. Horizontal B4W alignment. station = 0 to 0.
            {
                // x and y are filled by ref for each point and reused across all four loops.
                double x = 0;
                double y = 0;

                Transaction tr = doc.TransactionManager.TopTransaction; //the caller's, which stays open
                {
                    foreach (ObjectId oid in alignment.GetSampleLineGroupIds()) //Only one SampleLineGroup on an Alignment object.
                    {
                        // The try is per group: an exception is logged and the loop goes on to the
                        // next group, and points already added from the failing group stay in the
                        // list.
                        try
                        {
                            var slg = tr.GetObject(oid, OpenMode.ForRead) as SampleLineGroup;
                            if (slg is null) continue;
                            foreach (var slId in slg.GetSampleLineIds())
                            {
                                var sl = tr.GetObject(slId, OpenMode.ForWrite) as SampleLine;
                                if (sl is null) continue;
                                var ep = new EventPoint { Station = sl.Station };

                                // Offset 0 puts the point on the alignment itself at the sample
                                // line's station, and Z is fixed at 0.
                                CivilUtils.PointLocationNoException(alignment, sl.Station, 0, ref x, ref y);

                                ep.Location = new(x, y, 0);
                                // ParentId is the sample line group, not the sample line, so all
                                // points of one group share a parent and sort by station within
                                // it.
                                ep.ParentId = oid;

                                sampleLineEventPoints.Add(ep);
                            }
                        }
                        catch (Exception ex)
                        {
                            Utils.WriteLine(ex.Message);
                        }
                    }
                    foreach (ObjectId oid in alignment.GetProfileIds())
                    {
                        var p = tr.GetObject(oid, OpenMode.ForWrite) as Profile;
                        // Profiles of any type other than FG add no points.
                        if (p is null || p.ProfileType != Autodesk.Civil.DatabaseServices.ProfileType.FG) continue;
                        foreach (var pvi in p.PVIs)
                        {
                            var ep = new EventPoint { Station = pvi.RawStation };

                            CivilUtils.PointLocationNoException(alignment, pvi.RawStation, 0, ref x, ref y);

                            ep.ParentId = oid;
                            // Unlike the other sources, Z here carries the PVI elevation rather
                            // than 0.
                            ep.Location = new(x, y, pvi.Elevation);

                            profilePVIEventPoints.Add(ep);
                        }
                    }

                    // Design speed and station equation points get no ParentId here, so the
                    // comparer orders them by the handle of the default ObjectId and then by
                    // station.
                    foreach (DesignSpeed? ds in alignment.DesignSpeeds)
                    {
                        var ep = new EventPoint { Station = ds.Station };

                        CivilUtils.PointLocationNoException(alignment, ds.Station, 0, ref x, ref y);
                        ep.Location = new(x, y, 0);

                        designSpeedEventPoints.Add(ep);
                    }

                    foreach (StationEquation? se in alignment.StationEquations)
                    {
                        // The raw back station is used for both the stored Station and the
                        // location lookup.
                        var ep = new EventPoint { Station = se.RawStationBack };

                        CivilUtils.PointLocationNoException(alignment, se.RawStationBack, 0, ref x, ref y);
                        ep.Location = new(x, y, 0);

                        stationEquationEventPoints.Add(ep);
                    }
                }
            }
        }
        finally
        {
            // Sorting sits in finally so the lists are ordered even when the alignment is null, is
            // empty or an exception escapes.
            SortEx();
        }
    }

    public void SortEx ()
    {
        sampleLineEventPoints.SortEx();
        profilePVIEventPoints.SortEx();
        designSpeedEventPoints.SortEx();
        stationEquationEventPoints.SortEx();
    }

    public void ToLog ()
    {
        sampleLineEventPoints.ToLog(nameof(sampleLineEventPoints));
        profilePVIEventPoints.ToLog(nameof(profilePVIEventPoints));
        designSpeedEventPoints.ToLog("designSpeedsEventPoints");
        stationEquationEventPoints.ToLog("stationEquationsEventPoints");
    }

    /// <summary>
    /// SequenceEqual uses EventPoint's own equality position by position, so the same points in a
    /// different order compare unequal unless both sides were sorted.
    /// </summary>
    public bool Equals(AlignmentEventPoints? other)
    {
        if (other is null) return false;

        return sampleLineEventPoints.SequenceEqual(other.sampleLineEventPoints)
               && profilePVIEventPoints.SequenceEqual(other.profilePVIEventPoints)
               && designSpeedEventPoints.SequenceEqual(other.designSpeedEventPoints)
               && stationEquationEventPoints.SequenceEqual(other.stationEquationEventPoints);
    }

    public override bool Equals(object? obj) => Equals(obj as AlignmentEventPoints);
    /// <summary>
    /// Equal objects have lists of equal length, so hashing only the counts keeps equal objects on
    /// equal hashes.
    /// </summary>
    public override int GetHashCode() => HashCode.Combine(sampleLineEventPoints.Count, profilePVIEventPoints.Count, designSpeedEventPoints.Count, stationEquationEventPoints.Count);
}

public class EventPointComparer : Comparer<EventPoint>
{
    public override int Compare(EventPoint? x, EventPoint? y)
    {
        // A null on either side counts as equal to anything.
        if ((x == null) || (y == null)) return 0;
        if (x.ParentId.Handle.Value == y.ParentId.Handle.Value)
        {
            // Stations are compared with EqualsEx tolerance first: 10.0 against 10.0 returns 0,
            // and 12.0 against 10.0 returns 1.
            if (x.Station.EqualsEx(y.Station)) return 0;
            else if (x.Station > y.Station) return 1;
            return -1;
        }
        // Different parents sort by handle difference: handles 0x20 and 0x1A give 6, so the first
        // point sorts after the second.
        return (int)(x.ParentId.Handle.Value - y.ParentId.Handle.Value);
    }
}

public class EventPoints : List<EventPoint>
{
    public void SortEx () => Sort(new EventPointComparer());
    public void ToLog ( string name)
    {
        // An empty list writes nothing, not even its header line.
        if (this.Count == 0) return;

        Utils.WriteLine($"EventPoints name={name} count={Count}");
        foreach (var ep in this)
        {
            Utils.WriteLine($"ParentId={ep.ParentId} Station={ep.Station} Location=({ep.Location.X}, {ep.Location.Y}, {ep.Location.Z})");
        }
    }
}
