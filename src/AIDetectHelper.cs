/*
 * Wraps a native detection library, loaded from detect_onnx.dll, so HALCON images can be run
 * through a model. Init turns the model path into bytes, asks the library for a model handle and
 * records success in _isAIInitCompleted. Detect hands the image's raw plane pointers to the
 * sliding-window entry point and gets results back in a DetectInferenceResultEx. Dispose releases
 * the handle. The handle in _model is the state all three share, so Init must succeed before
 * Detect is useful, and Dispose ends the handle's life.
 */
using HalconDotNet;
using System;
using System.Runtime.InteropServices;
using Sense.Client.Model;

namespace Sense.Algorithm.Silicon
{
    public class AIDetectHelper
    {
        #region modelOnnx
        /// <summary>
        /// Returns an opaque model handle; Init treats a zero handle as failure.
        /// </summary>
        [DllImport("detect_onnx.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "init_detect")]
        private static extern IntPtr Init_detect(byte[] model_path, int model_path_len, int gpu_id, float confThreshold, float iouThreshold, int resize_width, int resize_height);

        [DllImport("detect_onnx.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "detect_sliding")]
        private static extern int Detect_Sliding(IntPtr model, IntPtr[] image, int image_count, int height, int width, ref DetectInferenceResultEx container);

        /// <summary>
        /// Overlap and offset are passed width first, then height, and the native side fills the
        /// result struct through the reference.
        /// </summary>
        [DllImport("detect_onnx.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "detect_sliding_ex")]
        private static extern int Detect_Sliding_Ex(IntPtr model, IntPtr[] image, int image_count, int height, int width, int overlap_w, int overlap_h, int offset_w, int offset_h, ref DetectInferenceResultEx container);

        [DllImport("detect_onnx.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "release_detect")]
        private static extern void Release_detect(IntPtr model);


        #endregion


        #region 接口
        /// <summary>
        /// Native model handle, where zero means no model is loaded; Init sets it and Dispose
        /// clears it.
        /// </summary>
        private IntPtr _model;
        /// <summary>
        /// True only after Init got a non-zero handle; a failed Init and Dispose both reset it.
        /// </summary>
        public Boolean _isAIInitCompleted = false;//AI是否初始化
        public AIDetectHelper()
        {
            _model = IntPtr.Zero;
        }

        public bool Init(string model_path, float confThreshold, float iouThreshold, int ImageWidth, int ImageHeight)
        {
            try
            {
                // GetBytes adds no terminating zero, so the native side depends on the explicit
                // length argument.
                byte[] modelPath = System.Text.Encoding.Default.GetBytes(model_path);
                // The length passed is the byte count of modelPath, which is longer than the
                // string when the path contains multi-byte characters. GPU index is always 0.
                _model = Init_detect(modelPath, modelPath.Length, 0, confThreshold, iouThreshold, ImageWidth, ImageHeight);
                if (_model == IntPtr.Zero)
                {
                    _isAIInitCompleted = false;
                    return false;
                }
                _isAIInitCompleted = true;
                return true;
            }
            catch (Exception ex)
            {
                // Exceptions from the call, such as the DLL failing to load, end up here and are
                // reported as false.
                AppLog.Error("算法释放失败，" + ex.Message);
                _isAIInitCompleted = false;
                return false;
            }
            
        }
        public void Dispose()
        {
            try
            {
                // Only a live handle is released, and it is cleared at once, so a second Dispose
                // or one after a failed Init does not reach the native side.
                if (_model != IntPtr.Zero)
                    Release_detect(_model);
                _model = IntPtr.Zero;
                _isAIInitCompleted = false;
            }catch (Exception ex)
            {
                AppLog.Error("算法释放失败，" + ex.Message);
            }
            
        }

        public int Detect(HImage image, out DetectInferenceResultEx detectionResult, int offsetX, int offsetY)
        {
            
            // Assigned before the try so the out parameter is set even when an exception makes the
            // method return 0.
            detectionResult = new DetectInferenceResultEx();
            try
            {
                int nChannels = image.CountChannels();
                IntPtr[] planes = new IntPtr[0];
                int iWidth = 0;
                int iHeight = 0;

                // Single-channel images send one plane; any other channel count goes through the
                // three-plane path.
                if (nChannels == 1)
                {
                    planes = new IntPtr[1] { image.GetImagePointer1(out string type, out iWidth, out iHeight) };
                }
                else
                {
                    planes = new IntPtr[3];
                    image.GetImagePointer3(out IntPtr R, out IntPtr G, out IntPtr B, out string type, out iWidth, out iHeight);
                    // Planes are reordered to blue, green, red, so the native side receives them
                    // in BGR order.
                    planes[0] = B;
                    planes[1] = G;
                    planes[2] = R;
                }

                // Overlap is fixed at 100 pixels in both directions; offsetX goes to the width
                // offset and offsetY to the height offset. The native return value is passed
                // through, while an exception is logged and yields 0.
                return Detect_Sliding_Ex(_model, planes, nChannels, iHeight, iWidth, 100, 100, offsetX, offsetY, ref detectionResult);
                
            }
            catch (Exception ex)
            {
                AppLog.Error(ex.Message.ToString());
                return 0;
            }
        }



        #endregion
    }
    
}
