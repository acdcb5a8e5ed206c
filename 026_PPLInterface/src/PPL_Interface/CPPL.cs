/*
 * Wraps the native PPL library behind one object per spectrum. The constructor passes the x and y
 * arrays to CreateInterface and keeps the pointer it returns. Each public method forwards its
 * arguments unchanged, together with that pointer, to the matching native entry point and returns
 * the PPL_Result code. The native side keeps state between calls: Deconvolve, ChargeDeconvolve and
 * DeIsotope report counts, and the later Get methods copy results into caller-allocated buffers
 * sized from those counts. The finalizer releases the native interface when the object is
 * collected.
 */
using System.Runtime.InteropServices;

namespace PPL_Interface
{
    public class CPPL
    {
        #region C_Declarations
        /// <summary>
        /// Every entry point uses the cdecl convention and takes the opaque interface pointer
        /// first. Each float[] argument is marshalled as a pointer to its first element, and a null
        /// array passes a null pointer.
        /// </summary>
        [DllImport("PPL-ReSpect10.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        unsafe private static extern System.IntPtr CreateInterface(float[] x, float[] y, int count);

        [DllImport("PPL-ReSpect10.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        unsafe private static extern void DestroyInterface(void* pInterface);

        /// <summary>
        /// The corrected argument receives one value per spectrum point when it is not null. The
        /// first BaselineCorrect overload below passes null here.
        /// </summary>
        [DllImport("PPL-ReSpect10.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        unsafe private static extern PPL_Result PPL_BaseLineCorrect(
            void* pInterface,
            float peakWidth,
            float FeatureWidth,
            float Fit,
            float[] corrected);

        [DllImport("PPL-ReSpect10.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        unsafe private static extern PPL_Result PPL_ModelSinglePeak(void* pInterface, float[] values, int pointcount, PPL_PEAK_PARMS* pp);

        [DllImport("PPL-ReSpect10.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        unsafe private static extern PPL_Result PPL_ModelPeakCluster(void* pInterface, float[] fragment, int count, float seed, PPL_PEAK_PARMS* pp);

        [DllImport("PPL-ReSpect10.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        unsafe private static extern PPL_Result PPL_ModelOverlappedPeaks(void* pInterface, float[] fragment, int count, float widthEst, PPL_PEAK_PARMS* pp);

        [DllImport("PPL-ReSpect10.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        unsafe private static extern PPL_Result PPL_Peakshape(void* pInterface, PPL_PEAK_PARMS* pp, float[] values, int count);

        [DllImport("PPL-ReSpect10.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        unsafe private static extern PPL_Result PPL_SupplyModels(void* pInterface, PPL_PEAK_PARMS[] modelParms, int numberofModels);

        /// <summary>
        /// PeakCount is written by the native call, and RespectWrapper uses that count to size the
        /// buffer it later hands to PPL_GetPeaks.
        /// </summary>
        [DllImport("PPL-ReSpect10.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        unsafe private static extern PPL_Result PPL_Deconvolve(void* pInterface, float fit, bool calcPWR, int* PeakCount, float minMZ, float maxMZ);

        /// <summary>
        /// No length is passed. The buffer size therefore comes from the count reported by the
        /// preceding PPL_Deconvolve.
        /// </summary>
        [DllImport("PPL-ReSpect10.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        unsafe private static extern PPL_Result PPL_GetPeaks(void* pInterface, PPL_PEAK_ITEM* returnedPeakList);

        /// <summary>
        /// RespectWrapper sets returnedPeakCount to the buffer length before the call and reads the
        /// number of selected peaks from it afterwards.
        /// </summary>
        [DllImport("PPL-ReSpect10.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        unsafe private static extern PPL_Result PPL_SelectPeaks(
            void* pInterface,
            PPL_PEAK_ITEM* returnedPeaks,
            int* returnedPeakCount,
            PPL_CONF_LEVEL eReject,
            bool relative,
            float significance,
            float fPWRLimit);

        /// <summary>
        /// ELECTROPARAS is passed by value as a sequential struct. nFoundMasses receives the number
        /// of records that PPL_GetZeroChargeMasses will later copy out.
        /// </summary>
        [DllImport("PPL-ReSpect10.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        unsafe private static extern PPL_Result PPL_ChargeDeconvolve(
            void* pInterface,
            ELECTROPARAS El,
            float massTolerance,
            bool ppmTol,
            int* nFoundMasses);

        [DllImport("PPL-ReSpect10.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        unsafe private static extern PPL_Result PPL_GetZeroChargeMasses(void* pInterface, MASS_PEAK* returnedPeaks);

        /// <summary>
        /// The count/peaks pairs here and for the evidence calls work in two steps: ask for the
        /// count for component Index, allocate that many XYZC or XYC records, then fetch them into
        /// that buffer.
        /// </summary>
        [DllImport("PPL-ReSpect10.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        unsafe private static extern PPL_Result PPL_GetContributingCount(void* pInterface, int Index, int* Count);

        [DllImport("PPL-ReSpect10.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        unsafe private static extern PPL_Result PPL_GetContributingPeaks(void* pInterface, int Index, XYZC* xyzc);

        /// <summary>
        /// nFoundMasses receives the count that sizes the buffer for PPL_GetMasses.
        /// </summary>
        [DllImport("PPL-ReSpect10.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        unsafe private static extern PPL_Result PPL_DeIsotope(void* pInterface, PPL_DEISOPARAS p, int* nFoundMasses);

        [DllImport("PPL-ReSpect10.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        unsafe private static extern PPL_Result PPL_GetMasses(void* pInterface, MASS_PEAK* returnedPeaks);

        [DllImport("PPL-ReSpect10.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        unsafe private static extern PPL_Result PPL_GetEvidenceCount(void* pInterface,int Index,int* Count);

        [DllImport("PPL-ReSpect10.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        unsafe private static extern PPL_Result PPL_GetEvidencePeaks(void* pInterface,int Index,XYC* xyc);
        #endregion

        /// <summary>
        /// Opaque native handle shared by every call. It becomes null, cast from IntPtr.Zero, when
        /// CreateInterface fails.
        /// </summary>
        private unsafe void* pInterface;

        /// <summary>
        /// The caller keeps the x and y arrays. nPoints is passed to the native side as given.
        /// </summary>
        public unsafe
        CPPL(float[] x, float[] y, int nPoints)
        {
            // create the interface and return a handle - 0 if it failed
            System.IntPtr handle;
            // The handle comes back as a native-sized pointer and is cast to a pointer, so it
            // holds the full address.
            handle = CreateInterface(x, y, nPoints);
            this.pInterface = (void*)handle;
            // A failure is only reported on the console. The object is still constructed, with a
            // null handle.
            if (handle == System.IntPtr.Zero)
                System.Console.WriteLine("Failed to create the PPL interface");
        }

        /// <summary>
        /// Runs on the finalizer thread when the GC collects the object. The null check skips
        /// DestroyInterface when creation failed. There is no Dispose, so release timing is left to
        /// the collector.
        /// </summary>
        unsafe ~CPPL()
        {
            if (this.pInterface != null)
                DestroyInterface(this.pInterface);
        }

        /// <summary>
        /// Passes null for corrected, so no per-point values come back to the caller.
        /// </summary>
        public unsafe PPL_Result
        BaselineCorrect(
            float peakWidth,
            float FeatureWidth,
            float Fit)
        {
            return PPL_BaseLineCorrect(this.pInterface, peakWidth, FeatureWidth, Fit, null);
        }
        /// <summary>
        /// The corrected array should have at least one slot per spectrum point; RespectWrapper
        /// allocates nPoints elements.
        /// </summary>
        public unsafe PPL_Result
        BaselineCorrect(
            float peakWidth,
            float FeatureWidth,
            float Fit,
            float[] corrected)
        {
            return PPL_BaseLineCorrect(this.pInterface, peakWidth, FeatureWidth, Fit, corrected);
        }
        /// <summary>
        /// The pointer must stay valid during the call. A struct in managed heap memory must
        /// therefore be pinned with fixed, or the struct should live on the stack.
        /// </summary>
        public unsafe PPL_Result
        ModelSinglePeak(float[] values, int pointCount, PPL_PEAK_PARMS* parms)
        {
            return PPL_ModelSinglePeak(this.pInterface, values, pointCount, parms);
        }
        public unsafe PPL_Result
        ModelPeakCluster(
            float[] fragment,
            int pointCount,
            float widthSeed,
            PPL_PEAK_PARMS* pp)
        {
            return PPL_ModelPeakCluster(this.pInterface, fragment, pointCount, widthSeed, pp);
        }
        public unsafe PPL_Result
        ModelOverlappedPeaks(
            float[] fragment,
            int pointCount,
            float widthEstimate,
            PPL_PEAK_PARMS* pPP)
        {
            return PPL_ModelOverlappedPeaks(this.pInterface, fragment, pointCount, widthEstimate, pPP);
        }
        public unsafe PPL_Result
        Peakshape(PPL_PEAK_PARMS* parms, float[] values, int pointCount)
        {
            return PPL_Peakshape(this.pInterface, parms, values, pointCount);
        }
        /// <summary>
        /// The array is marshalled as contiguous sequential structs. numberOfPeakModels tells the
        /// native side how many to read.
        /// </summary>
        public unsafe PPL_Result
        supplyModels(PPL_PEAK_PARMS[] modelParms, int numberOfPeakModels)
        {
            return PPL_SupplyModels(this.pInterface, modelParms, numberOfPeakModels);
        }
        /// <summary>
        /// Peak_Count must point to writable memory, such as the address of a stack local, as
        /// RespectWrapper uses.
        /// </summary>
        public unsafe PPL_Result
        Deconvolve(float fit, bool calcPWR, int* Peak_Count, float minMZ, float maxMZ)
        {
            return PPL_Deconvolve(this.pInterface, fit, calcPWR, Peak_Count, minMZ, maxMZ);
        }
        /// <summary>
        /// No count is passed, so returnedPeakArray must hold the number reported by the last
        /// Deconvolve.
        /// </summary>
        public unsafe PPL_Result
        Get_Peaks(PPL_PEAK_ITEM* returnedPeakArray)
        {
            return PPL_GetPeaks(this.pInterface, returnedPeakArray);
        }
        /// <summary>
        /// eReject picks the rejection level; RespectAttribute.ConfidenceLevel maps a percentage
        /// onto it, for example 95 gives REJ_95PCT.
        /// </summary>
        public unsafe PPL_Result
        SelectPeaks(
            PPL_PEAK_ITEM* returnedPeaks,
            int* returnedPeakCount,
            PPL_CONF_LEVEL eReject,
            bool relative,
            float significance,
            float fPWRLimit)
        {
            return PPL_SelectPeaks(this.pInterface, returnedPeaks, returnedPeakCount, eReject, relative, significance, fPWRLimit);
        }
        public unsafe PPL_Result
        ChargeDeconvolve(
            ELECTROPARAS ElectroParas,
            float massTolerance,
            bool ppmTol,
            int* nFoundMasses)
        {
            return PPL_ChargeDeconvolve(this.pInterface, ElectroParas, massTolerance, ppmTol, nFoundMasses);
        }
        public unsafe PPL_Result
        GetZeroChargeMasses(MASS_PEAK* returnedPeaks)
        {
            return PPL_GetZeroChargeMasses(this.pInterface, returnedPeaks);
        }
        /// <summary>
        /// Call this before GetContributingPeaks to learn how many XYZC records to allocate for
        /// component Index.
        /// </summary>
        public unsafe PPL_Result
        GetContributingCount(int Index, int* Count)
        {
            return PPL_GetContributingCount(this.pInterface, Index, Count);
        }
        public unsafe PPL_Result
        GetContributingPeaks(int Index, XYZC* xyzc)
        {
            return PPL_GetContributingPeaks(this.pInterface, Index, xyzc);
        }
        public unsafe PPL_Result
        DeIsotope(
            PPL_DEISOPARAS p,
            int* nFoundMasses)
        {
            return PPL_DeIsotope(this.pInterface, p, nFoundMasses);
        }
        /// <summary>
        /// The buffer size comes from the count reported by the last DeIsotope.
        /// </summary>
        public unsafe PPL_Result
        GetMasses(MASS_PEAK* returnedPeaks)
        {
            return PPL_GetMasses(this.pInterface, returnedPeaks);
        }
        /// <summary>
        /// Call this before GetEvidencePeaks to learn how many XYC records to allocate for
        /// component Index.
        /// </summary>
        public unsafe PPL_Result
        GetEvidenceCount(int Index, int* Count)
        {
            return PPL_GetEvidenceCount(this.pInterface, Index, Count);
        }
        public unsafe PPL_Result
        GetEvidencePeaks(int Index, XYC* xyc)
        {
            return PPL_GetEvidencePeaks(this.pInterface, Index, xyc);
        }
    }
}
