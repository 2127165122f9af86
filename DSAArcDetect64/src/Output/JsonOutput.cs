/*
 * Runs ResizableBarDetection with the OEM name and writes the resulting ArcOutput to the console
 * as one JSON string. The detector loads its own config file.
 */
using System;

namespace DSAArcDetect64.Output
{
    using Intel.DSA.CommonCore.Rules.Models;

    public class JsonOutput : OutputBase
    {

        public JsonOutput(Uri dataUri, string oemName) : base(dataUri, oemName)
        {
        }

        public override void RunDetection()
        {
            ResizableBarDetection resizableBarDetection = new ResizableBarDetection();

            resizableBarDetection.Detect(out ArcOutput output, this.OemName);

            Console.WriteLine(output.SerializeToJson());
        }
    }
}
