// Stand-in for the SP49 interface board, a USB device that is not here. It is no driver: it
// models the device under test as a load on the DUT supply VDUT that draws VDUT / 5 kOhm at
// rest and VDUT / 500 Ohm during a 0.2 s burst once a second while the sensor is busy, with
// +-0.2 mA of random noise. PP2 is high during each burst and PP3 toggles at each burst. Its
// time runs on from call to call. It holds only the members that MainForm calls.
using System;
using System.Collections.Generic;

namespace SP49_InterfaceBoard_Library
{
    public class SP49_InterfaceBoard
    {
        private const double RestResistance_Ohm = 5000;
        private const double BusyResistance_Ohm = 500;
        private const double BurstPeriod_S = 1.0;
        private const double BurstDuration_S = 0.2;
        private const double Noise_A = 0.0002;
        /// <summary>
        /// A capture waits for its trigger at most this many screens of samples per call.
        /// </summary>
        private const int TriggerSearchScreens = 100;

        private double _Time_S = 0;
        private Random _Noise = new Random();

        public double VDUT;

        /// <summary>
        /// Takes the next NumSamples samples, SamplingtimeS apart: current in amperes and the PP2
        /// and PP3 levels.
        /// </summary>
        public void ReadStreamedData(int NumSamples, double SamplingtimeS, out double[] CurMeasValues, out bool[] PP2Levels, out bool[] PP3Levels)
        {
            CurMeasValues = new double[NumSamples];
            PP2Levels = new bool[NumSamples];
            PP3Levels = new bool[NumSamples];
            for (int i = 0; i < NumSamples; i++)
            {
                ReadSample(SamplingtimeS, out CurMeasValues[i], out PP2Levels[i], out PP3Levels[i]);
            }
        }

        /// <summary>
        /// Captures TotNumSamples samples, NumSamplesAfterTrigger of them after the first sample
        /// where the current rises through TriggerLevel_A. Returns false, with no capture, when
        /// the current does not rise through the level within the search.
        /// </summary>
        public bool ReadTriggeredData(double TriggerLevel_A, int TotNumSamples, int NumSamplesAfterTrigger, double SamplingtimeS, out double[] CurMeasValues, out bool[] PP2Levels, out bool[] PP3Levels)
        {
            List<double> Currents = new List<double>();
            List<bool> PP2 = new List<bool>();
            List<bool> PP3 = new List<bool>();
            CurMeasValues = null;
            PP2Levels = null;
            PP3Levels = null;

            for (int n = 0; n < TriggerSearchScreens * TotNumSamples; n++)
            {
                double Current;
                bool PP2Level;
                bool PP3Level;
                ReadSample(SamplingtimeS, out Current, out PP2Level, out PP3Level);
                Currents.Add(Current);
                PP2.Add(PP2Level);
                PP3.Add(PP3Level);

                // The trigger sample ends the part before the trigger, which must be complete.
                int Last = Currents.Count - 1;
                int Start = Last + 1 - (TotNumSamples - NumSamplesAfterTrigger);
                if (Last > 0 && Start >= 0 && Currents[Last - 1] < TriggerLevel_A && Currents[Last] >= TriggerLevel_A)
                {
                    double[] After;
                    bool[] PP2After;
                    bool[] PP3After;
                    ReadStreamedData(NumSamplesAfterTrigger, SamplingtimeS, out After, out PP2After, out PP3After);
                    Currents.AddRange(After);
                    PP2.AddRange(PP2After);
                    PP3.AddRange(PP3After);
                    CurMeasValues = Currents.GetRange(Start, TotNumSamples).ToArray();
                    PP2Levels = PP2.GetRange(Start, TotNumSamples).ToArray();
                    PP3Levels = PP3.GetRange(Start, TotNumSamples).ToArray();
                    return true;
                }
            }
            return false;
        }

        private void ReadSample(double SamplingtimeS, out double Current, out bool PP2Level, out bool PP3Level)
        {
            long BurstNumber = (long)Math.Floor(_Time_S / BurstPeriod_S);
            bool Busy = _Time_S - BurstNumber * BurstPeriod_S < BurstDuration_S;
            Current = VDUT / (Busy ? BusyResistance_Ohm : RestResistance_Ohm) + (_Noise.NextDouble() * 2 - 1) * Noise_A;
            PP2Level = Busy;
            PP3Level = BurstNumber % 2 != 0;
            _Time_S += SamplingtimeS;
        }
    }
}
