// Stand-in for the fingerprint-reader SDK (DPUruNet), a device's library that no package serves: one simulated
// reader with only the members GarriRen's teste form calls. It opens with DP_SUCCESS and reports
// DP_STATUS_READY; a caller sets Status.Status to reach the busy, calibration and other states.
using System.Collections.Generic;

namespace DPUruNet
{
    public class Constants
    {
        public enum ResultCode { DP_SUCCESS }
        public enum ReaderStatuses { DP_STATUS_READY, DP_STATUS_BUSY, DP_STATUS_NEED_CALIBRATION }
        public enum CapturePriority { DP_PRIORITY_COOPERATIVE }
        public enum CaptureProcessing { DP_IMG_PROC_DEFAULT }

        public class Formats
        {
            public enum Fid { ISO }
        }
    }

    public class ReaderStatus
    {
        public Constants.ReaderStatuses Status = Constants.ReaderStatuses.DP_STATUS_READY;
    }

    public class Reader
    {
        public ReaderStatus Status = new ReaderStatus();

        public Constants.ResultCode Open(Constants.CapturePriority priority)
        {
            return Constants.ResultCode.DP_SUCCESS;
        }

        public Constants.ResultCode GetStatus()
        {
            return Constants.ResultCode.DP_SUCCESS;
        }

        public Constants.ResultCode Calibrate()
        {
            this.Status.Status = Constants.ReaderStatuses.DP_STATUS_READY;
            return Constants.ResultCode.DP_SUCCESS;
        }

        /// <summary>
        /// The simulated reader has no sensor: a capture finds no finger and ends at once.
        /// </summary>
        public Constants.ResultCode CaptureAsync(Constants.Formats.Fid format, Constants.CaptureProcessing processing, int resolution)
        {
            return Constants.ResultCode.DP_SUCCESS;
        }

        public Constants.ResultCode Capture(Constants.Formats.Fid format, Constants.CaptureProcessing processing, int timeout, int resolution)
        {
            return Constants.ResultCode.DP_SUCCESS;
        }

        public Constants.ResultCode Reset()
        {
            this.Status.Status = Constants.ReaderStatuses.DP_STATUS_READY;
            return Constants.ResultCode.DP_SUCCESS;
        }

        public Constants.ResultCode StartStreaming()
        {
            return Constants.ResultCode.DP_SUCCESS;
        }

        /// <summary>
        /// The simulated reader holds no device, so closing it releases nothing.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class ReaderCollection : List<Reader>
    {
        private static ReaderCollection leitores = new ReaderCollection { new Reader() };

        public static ReaderCollection GetReaders()
        {
            return leitores;
        }
    }
}
