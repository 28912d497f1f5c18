/*
 * Kinds of geoid model source; the readers shown tag GeoidModelFile with KIsg, KIsg2 or KOsgm.
 */
namespace IxteNor
{
    public enum ModelType
    {
        KEllipsoid,
        KDat,
        KIsg,
        KIsg2,
        KBin,
        KOsgm,
        KGri,
        KByn
    }

}
