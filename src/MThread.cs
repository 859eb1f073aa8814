/*
 * Runs one background worker that drains a queue of ResultInfo objects. AddResult enqueues under a
 * lock; on each pass ProcRun dequeues one result, calls its ProcResult and then the ResultProcDone
 * callback, and sleeps 1 ms. Start creates the thread once and resets the queues. Stop sets a stop
 * flag, waits a bounded time for the thread to end, aborts it if it is still alive, and empties
 * both queues. The command list ReqList is read, nulled or cleared by private helpers, and all
 * access to it and to the result queue goes through locker.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace Sense.Algorithm.Silicon
{

    /// <summary>
    /// 多线程处理
    /// </summary>
    public class MThread
    {
        private Thread _threadRun;

        /// <summary>
        /// Guards ReqList and ResultsQueue. ProcRun holds it only while dequeuing and calls
        /// ProcResult outside it, so AddResult is not blocked while a result is processed.
        /// </summary>
        private readonly object locker = new object();
        /// <summary>
        /// Set by Notify. ProcRun polls with Thread.Sleep and does not wait on this event.
        /// </summary>
        private AutoResetEvent _newCmdEvent;
        /// <summary>
        /// Set by Stop and checked at the start of every ProcRun pass; Start and the end of ProcRun
        /// reset it to false.
        /// </summary>
        private bool _StopFlag;
        private bool _IsRuning;
        /// <summary>
        /// 指令队列
        /// </summary>
        private List<ICmd> ReqList;
        /// <summary>
        /// 结果队列
        /// </summary>
        private Queue<ResultInfo> ResultsQueue;

        public CmdDoneHandler CmdDone;
        /// <summary>
        /// Invoked on the worker thread after each successful ProcResult; when it is null, nothing
        /// is called.
        /// </summary>
        public ResultProcDoneHandler ResultProcDone;

        public MThread()
        {
            ReqList = new List<ICmd>();
            ResultsQueue = new Queue<ResultInfo>();
            _threadRun = null;
            _newCmdEvent = new AutoResetEvent(false);
            TName = "";
            _StopFlag = false;
            _IsRuning = false;

        }

        /// <summary>
        /// Becomes true only once ProcRun begins on the new thread, so right after Start it can
        /// still read false.
        /// </summary>
        public bool IsRuning
        {

            get { return _IsRuning; }
        }

        public string TName { get; set; }

        /// <summary>
        /// 通知有新的指令执行
        /// </summary>
        public void Notify()
        {
            if (_newCmdEvent != null)
            {
                _newCmdEvent.Set();
            }
        }

        /// <summary>
        /// Safe to call from any thread through the lock; results are processed in FIFO order, one
        /// per worker pass.
        /// </summary>
        public void AddResult(ResultInfo result)
        {
            lock (locker)
            {
                ResultsQueue.Enqueue(result);
            }
        }

        /// <summary>
        /// The count includes null slots that GetCmd leaves behind.
        /// </summary>
        private int ReqListCount
        {
            get
            {
                int nCount = 0;
                lock (locker)
                {
                    nCount = ReqList.Count;
                }
                return nCount;
            }
        }

        private void ClearReq()
        {
            lock (locker)
            {
                ReqList.Clear();
            }
        }

        /// <summary>
        /// Copies and empties the list under one lock, so each command is handed out only once;
        /// null slots are copied along with the rest.
        /// </summary>
        private List<ICmd> GetReqList()
        {
            List<ICmd> cmds = new List<ICmd>();
            lock (locker)
            {
                for (int i = 0; i < ReqList.Count; i++)
                {
                    cmds.Add(ReqList[i]);
                }
                ReqList.Clear();
            }
            return cmds;
        }

        /// <summary>
        /// Returns the first non-null command whose ProcDone is false without removing it. Finished
        /// commands passed on the way become null, so the list never shrinks. Example: for [done,
        /// pending], slot 0 becomes null and the pending command is returned.
        /// </summary>
        private ICmd GetCmd()
        {
            ICmd cmd = null;
            lock (locker)
            {
                for (int i = 0; i < ReqList.Count; i++)
                {
                    if (ReqList[i] != null)
                    {
                        if (!ReqList[i].ProcDone)
                        {
                            cmd = ReqList[i];
                            break;
                        }
                        else
                        {
                            ReqList[i] = null;
                        }
                    }
                }
            }

            return cmd;
        }

        /// <summary>
        /// 启动处理线程
        /// </summary>
        public bool Start()
        {
            bool bRet = false;

            if (!_IsRuning && _threadRun == null)
            {
                _StopFlag = false;
                ClearReq();
                ResultsQueue = new Queue<ResultInfo>();
                _threadRun = new Thread(ProcRun);
                _threadRun.Priority = ThreadPriority.AboveNormal;
                if (TName != null && TName.Length > 0)
                {
                    _threadRun.Name = TName;
                }
                _threadRun.Start();
                bRet = true;
            }


            return bRet;
        }

        /// <summary>
        /// 关闭处理线程
        /// </summary>
        /// <param name="nWait"></param>
        public void Stop(long nWait = 200)
        {
            _StopFlag = true;
            Notify();
            try
            {

                if (_threadRun != null)
                {
                    if (nWait > 0)
                    {

                        TimeCount timeCount = new TimeCount();
                        bool bRet = true;
                        while (true)
                        {
                            // Each round signals again, joins twice for 1 ms each and sleeps 1 ms.
                            // The loop ends when both joins succeed or when the time passes nWait.
                            Notify();
                            if (timeCount.GetTime() > nWait)
                            {
                                break;
                            }
                            bRet = _threadRun.Join(1);
                           
                            if(_threadRun!=null)
                            {
                                bRet = bRet && _threadRun.Join(1);
                            }                           

                            Thread.Sleep(1);
                            if (bRet)
                            {
                                break;
                            }
                        }

                        // Reached after a timeout or after a successful join; Abort is called only
                        // if the thread is still alive.
                        if (_threadRun.IsAlive)
                        {
                            _threadRun.Abort();
                        }
                    }
                }
                // Results still queued at this point are discarded without being processed.
                ClearReq();
                ResultsQueue = new Queue<ResultInfo>();

            }
            catch (Exception ex)
            {
                AppLog.Error("处理线程(" + TName + ")退出异常", ex);
            }
            finally
            {

                _threadRun = null;
                _IsRuning = false;
            }
        }

        /// <summary>
        /// Thread body started by Start. It sets _IsRuning itself and exits only through _StopFlag.
        /// </summary>
        public void ProcRun()
        {
            DateTime startTime = DateTime.Now;

            AppLog.Info("处理线程(" + TName + ")启动");
            _IsRuning = true;
            while (true)
            {
                // The flag is read once per pass, so stopping can wait for one ProcResult call
                // plus the 1 ms sleep.
                if (_StopFlag)
                {
                    AppLog.Debug("处理线程(" + TName + ")请求停止:" + TName);
                    break;
                }
                try
                {


                    ResultInfo result = null;
                    lock (locker)
                    {
                        if (ResultsQueue.Count > 0)
                        {
                            result = ResultsQueue.Dequeue();
                        }
                    }
                    // An exception from ProcResult or the callback is logged below, and the loop
                    // moves on to the next result; the failed result is not put back.
                    if (result != null)
                    {
                        result.ProcResult();
                        if (ResultProcDone != null)
                        {
                            ResultProcDone(result);
                        }
                    }
                }
                catch (Exception ex)
                {

                    AppLog.Error("ProcRun Error:" + ex.ToString());
                }
                finally
                {
                   
                }

                // The sleep runs even when more results are waiting, so each result costs at least
                // one sleep.
                Thread.Sleep(1);
            }
            // Clearing both flags on exit leaves a clean state for a later Start.
            _IsRuning = false;
            _StopFlag = false;

            AppLog.Info("处理线程(" + TName + ")退出");

        }





    }


}
