/*
 * Carries one command's data: result, product, title, port, shmName list and index, with a done
 * flag and an InspectDoneHandler field. Dispose releases the result and clears the reference, so a
 * second Dispose does nothing.
 */
using System;
using System.Collections.Generic;
using HalconDotNet;
using Sense.Algorithm.Silicon;

namespace Sense.Algorithm.Silicon
{
    public class ICmd : IDisposable
    {
        /// <summary>
        /// This is a public field, not an event, so any holder can replace it or call it directly.
        /// </summary>
        public InspectDoneHandler InspectDoneEvent;
        private ProductInfo product;
        private bool procDone = false;

        public ResultInfo result { get; set; }
        public string title { get; set; }
        public int port { get; set; }
        public List<string> shmName { get; set; }
        public string CmdIndex { get; set; }

        public bool ProcDone
        {
            get { return procDone; }
            set { procDone = value; }
        }

        public ProductInfo NewProduct
        {
            get { return product; }
            set { product = value; }
        }

        public ICmd() { }

        public ICmd(ResultInfo newResult)
        {
            this.result = newResult;
        }

        public void Dispose()
        {
            if (result != null)
            {
                result.Dispose();
                result = null;
            }
        }
    }
}
