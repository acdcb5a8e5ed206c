/*
 * Offers the native deconvolution interface to managed callers through List and out parameters.
 * The constructor converts the double spectrum to float arrays and builds the single CPPL that all
 * later calls share. Deconvolve and ChargeDeconvolve store their counts in fields. Get_Peaks,
 * SelectPeaks and GetZeroChargeMasses use those fields to size the pinned buffers they pass, so
 * each retrieval must follow its counting call; before that, they return OK with an empty list.
 * GetContributingPeaks instead asks the native side for its count first.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PPL_Interface;


namespace ThermoFisher.ProteinDeconvolution.RespectWrappers
{
    public class RespectWrapper
    {
        CPPL cppl;
        int nPoints = 0;            // number of points in the original spectrum
        int nPeakArray = 0;         // number of peaks detected in the Deconvolve method 
        int nMassPeaks = 0;         // number of mass peaks returned by the ChargeDeconvolve method

        public
        RespectWrapper(List<double> xPoints, List<double> yPoints)
        {
            // Uses the shorter list, so mismatched inputs are truncated: 5 x values and 4 y values
            // give 4 points.
            nPoints = Math.Min(xPoints.Count, yPoints.Count);
            if (nPoints <= 1)
                new ArgumentException("ReSpectWrapper can't load spectrum length <= 1");
            float[] xp = new float[nPoints];
            float[] yp = new float[nPoints];
            for (int i = 0; i < nPoints; i++)
            {
                // Narrowing to float keeps about seven significant digits, so m/z 1234.56789
                // becomes about 1234.5679.
                xp[i] = (float)xPoints[i];
                yp[i] = (float)yPoints[i];
            }

            // Any exception from the constructor, such as DllNotFoundException, is replaced by a
            // generic Exception with a hint message, and the original is not attached.
            try
            {
                cppl = new CPPL(xp, yp, nPoints);
            }
            catch
            {
                throw new Exception("RespectWrapper couldn't build a CPPL object.  Is the ReSpect DLL missing?");
            }
        }

        public PPL_Result
        BaselineCorrect(
            double dPeakWidth,
            double dFeatureWidth,
            double dFit)
        {
            if (nPoints <= 1)
                new Exception("ReSpectWrapper can't perform baseline subtraction for spectrum length <= 1");
            return cppl.BaselineCorrect((float)dPeakWidth, (float)dFeatureWidth, (float)dFit);
        }
        public PPL_Result
        BaselineCorrect(
            double dPeakWidth,
            double dFeatureWidth,
            double dFit,
            out List<double> ldCorrection)
        {
            if (nPoints <= 1)
                new Exception("ReSpectWrapper can't perform baseline subtraction for spectrum length <= 1");
            // The buffer has one slot per spectrum point for the native call to fill, and the
            // values are widened back to double.
            float[] corrections = new float[nPoints];
            PPL_Result ret = cppl.BaselineCorrect((float)dPeakWidth, (float)dFeatureWidth, (float)dFit, corrections);
            ldCorrection = new List<double>();
            for (int i = 0; i < nPoints; i++)
                ldCorrection.Add(corrections[i]);
            return ret;
        }
        public PPL_Result
        SupplyModels(List<PPL_PEAK_PARMS> lcModelParms)
        {
            int nModels = lcModelParms.Count;
            if (nModels <= 0)
                new ArgumentException("ReSpectWrapper didn't receive any peak models");
            // Copying into an array gives the marshaller contiguous structs, which a List cannot
            // provide.
            PPL_PEAK_PARMS[] parms = new PPL_PEAK_PARMS[nModels];
            for (int i = 0; i < nModels; i++)
                parms[i] = lcModelParms[i];
            return cppl.supplyModels(parms, nModels);
        }
        public unsafe PPL_Result
        Deconvolve(double dFit, bool calcPWR, out int nPeakCount, double minMZ, double maxMZ)
        {
            // returns nPeakCount and keeps it for the later peak list retrieval
            int count;
            // Taking &count needs no fixed because count is a stack local.
            PPL_Result ret = cppl.Deconvolve((float)dFit, calcPWR, &count, (float)minMZ, (float)maxMZ);
            nPeakCount = count;
            // Stored so that Get_Peaks and SelectPeaks can size their buffers; each later
            // Deconvolve overwrites it.
            nPeakArray = nPeakCount;
            return ret;
        }
        public unsafe PPL_Result
        Get_Peaks(out List<PPL_PEAK_ITEM> lcPeakArray)
        {
            // Returning early also keeps &arReturned[0] from throwing on a zero-length array.
            if (nPeakArray <= 0)
            {
                lcPeakArray = new List<PPL_PEAK_ITEM>();
                return PPL_Result.OK;
            }
            PPL_PEAK_ITEM[] arReturned = new PPL_PEAK_ITEM[nPeakArray];
            PPL_Result ret;
            // fixed pins the array so the GC cannot move it while native code writes into it.
            fixed (PPL_PEAK_ITEM* p = &arReturned[0])
            {
                ret = cppl.Get_Peaks(p);
            }
            lcPeakArray = new List<PPL_PEAK_ITEM>();
            for (int i = 0; i < nPeakArray; i++)
                lcPeakArray.Add(arReturned[i]);
            return ret;
        }
        public unsafe PPL_Result
        SelectPeaks(
            out List<PPL_PEAK_ITEM> lcPeakArray,
            out int nPeakArraySelected,
            PPL_CONF_LEVEL eConfidenceLevel,
            bool bUseRelativeIntensities,
            int nPeakSignificance,
            float fPWRLimit
            )
        {
            if (nPeakArray <= 0)
            {
                lcPeakArray = new List<PPL_PEAK_ITEM>();
                nPeakArraySelected = 0;
                return PPL_Result.OK;
            }
            PPL_PEAK_ITEM[] arReturned = new PPL_PEAK_ITEM[nPeakArray];
            // nPAS goes in as the buffer capacity and comes back as the number kept. For example,
            // 120 peaks in and 85 selected means only the first 85 slots are copied.
            int nPAS = nPeakArray;
            // pSig reaches the float significance parameter through implicit int-to-float
            // conversion.
            int pSig = nPeakSignificance;
            PPL_Result ret;
            fixed (PPL_PEAK_ITEM* p = &arReturned[0])
            {
                ret = cppl.SelectPeaks(p, &nPAS, eConfidenceLevel, bUseRelativeIntensities, pSig, fPWRLimit); 
            }
            nPeakArraySelected = nPAS;
            lcPeakArray = new List<PPL_PEAK_ITEM>();
            for (int i = 0; i < nPeakArraySelected; i++)
                lcPeakArray.Add(arReturned[i]);
            return ret;
        }
        public unsafe PPL_Result
        ChargeDeconvolve
        (
            ELECTROPARAS electroParas,
            double dMassTolerance,
            bool isPPM,
            out int nMassCount
        )
        {
            int nmc;
            float tol = (float)dMassTolerance;
            PPL_Result ret = cppl.ChargeDeconvolve(electroParas, tol, isPPM,&nmc);
            nMassCount = nmc;
            // Kept for GetZeroChargeMasses, which allocates exactly this many MASS_PEAK records.
            nMassPeaks = nMassCount;
            return ret;
        }
        public unsafe PPL_Result
        GetZeroChargeMasses(out List<MASS_PEAK> lcMassPeaks)
        {
            // The early return avoids indexing an empty array in the fixed statement below.
            if (nMassPeaks <= 0)
            {
                lcMassPeaks = new List<MASS_PEAK>();
                return PPL_Result.OK;
            }
            MASS_PEAK[] arReturned = new MASS_PEAK[nMassPeaks];
            PPL_Result ret;
            fixed (MASS_PEAK* p = &arReturned[0])
            {
                ret = cppl.GetZeroChargeMasses(p);
            }
            lcMassPeaks = new List<MASS_PEAK>();
            for (int i = 0; i < nMassPeaks; i++)
                lcMassPeaks.Add(arReturned[i]);
            return ret;
        }
        public unsafe PPL_Result
        GetContributingPeaks(int iComponent, out List<XYZC> lcXYZC)
        {
            // get number of peaks contributing to the nth mass peak
            lcXYZC = new List<XYZC>();

            int count;
            PPL_Result ret;
            // The count is fetched first so that the XYZC array matches what the native call
            // writes for this component.
            ret = cppl.GetContributingCount(iComponent, &count);
            if (ret != PPL_Result.OK)
                return ret;
            // A zero or negative count is reported as Fail rather than as an empty OK, unlike the
            // other retrieval methods, and this also avoids indexing an empty array.
            if (count <= 0)
                return PPL_Result.Fail;
            // build array and get peaks
            XYZC[] xyzc = new XYZC[count];
            fixed (XYZC* p = &xyzc[0])
            {
                ret = cppl.GetContributingPeaks(iComponent, p);

			}
            // On any failure lcXYZC stays empty, since it was created before the first native
            // call.
            if (ret != PPL_Result.OK)
                return ret;
            for (int i = 0; i < xyzc.Length; i++)
                lcXYZC.Add(xyzc[i]);
            return ret;
        }
        /// <summary>
        /// Exposes the underlying CPPL for calls this class does not wrap, such as DeIsotope and
        /// the evidence queries.
        /// </summary>
        public CPPL GetCPPL() { return cppl; }
    }
}
