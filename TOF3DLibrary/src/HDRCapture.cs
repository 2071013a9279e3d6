/*
 * Combines several captures of the same pixel grid into one per-pixel distance map, and in the
 * list form also an amplitude map, by choosing for each pixel the reading whose amplitude looks
 * best. The width and height passed to the constructor fix the size of both result arrays. Each
 * MergeCaptures overload walks every pixel index and hands that pixel's readings to the matching
 * GetBestDistance overload. The two-capture path sorts amplitudes into fixed bands, while the list
 * path scores each amplitude by how far it is from an ideal value. SaveToFile and LoadFromFile
 * write and read the result arrays in one fixed raw layout.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace TOF3DLibrary {
    public class HDRCapture {
        /// <summary>
        /// Only the list merge uses these. An amplitude from FLOOR through CEILING, inclusive, is a
        /// candidate, and among the candidates the one closest to IDEAL wins. The two-capture path
        /// uses its own literal band limits instead.
        /// </summary>
        public static readonly int AMPLITUDE_THRESHOLD_FLOOR = 25;
        public static readonly int AMPLITUDE_IDEAL_VALUE = 1200;
        public static readonly int AMPLITUDE_THRESHOLD_CEILING = 2500;

        readonly int _Width;
        readonly int _Height;

        /// <summary>
        /// These hold one entry per pixel, indexed 0 to Width*Height-1, matching the input
        /// captures' arrays index for index. _Amplitudes is filled only by the list merge and by
        /// LoadFromFile.
        /// </summary>
        readonly UInt16[] _Amplitudes;
        readonly double[] _Distances;

        public HDRCapture (int width, int height) {
            _Width = width;
            _Height = height;
            _Amplitudes = new UInt16[_Width * _Height];
            _Distances = new double[_Width * _Height];
        }

        /// <summary>
        /// Only _Distances is written here, so _Amplitudes keeps whatever it held before. Both
        /// captures need at least Width*Height entries in their Distances and Amplitudes arrays.
        /// </summary>
        public void MergeCaptures (EPCTOFCapture lowCapture, EPCTOFCapture highCapture) {
            if (lowCapture == null) {
                throw new ArgumentNullException ("lowCapture");
            }
            if (highCapture == null) {
                throw new ArgumentNullException ("highCapture");
            }

            for (int index = 0; index < (_Width * _Height); index++) {
                _Distances[index] = GetBestDistance (lowCapture.Distances[index], lowCapture.Amplitudes[index],
                    highCapture.Distances[index], highCapture.Amplitudes[index]);
            }
        }

        /// <summary>
        /// These are per-pixel scratch buffers shared across calls by the list merge, with one slot
        /// per capture and room for ten. Only the first captures.Count slots are meaningful for the
        /// current pixel.
        /// </summary>
        readonly UInt16[] amplitudes = new UInt16[10];
        readonly double[] distances = new double[10];

        /// <summary>
        /// For each pixel, this gathers that pixel's amplitude and distance from every capture into
        /// the scratch buffers. GetBestDistance then writes the chosen pair straight into both
        /// result arrays through ref.
        /// </summary>
        public void MergeCaptures (List<EPCTOFCapture> captures) {
            if (captures == null) {
                throw new ArgumentNullException ("captures");
            }

            for (int index = 0; index < (_Width * _Height); index++) {
                for (int c = 0; c < captures.Count; c++) {
                    amplitudes[c] = captures[c].Amplitudes[index];
                    distances[c] = captures[c].Distances[index];
                }

                GetBestDistance (amplitudes, distances, captures.Count, ref _Amplitudes[index], ref _Distances[index]);
            }
        }

        /// <summary>
        /// The four predicates split amplitude into bands. Below 25 is under-exposed, 25 to 99 is
        /// usable, 100 to 2000 is preferred, and above 2000 is over-exposed.
        /// </summary>
        bool IsAmplitudeUnderExposed (double amplitudeValue) {
            if (amplitudeValue < 25.0) { return true; }
            return false;
        }

        bool IsAmplitudeUsable (double amplitudeValue) {
            if ((amplitudeValue >= 25.0) && (amplitudeValue <= 99.0)) { return true; }
            return false;
        }

        bool IsAmplitudePreferred (double amplitudeValue) {
            if ((amplitudeValue >= 100.0) && (amplitudeValue <= 2000.0)) { return true; }
            return false;
        }

        bool IsAmplitudeOverExposed (double amplitudeValue) {
            if (amplitudeValue > 2000.0) { return true; }
            return false;
        }

        /// <summary>
        /// The first matching rule wins. Distances that agree are averaged. Otherwise a preferred
        /// amplitude beats anything else, with the higher amplitude winning when both are
        /// preferred, and then usable is handled the same way. When both are under-exposed the
        /// higher amplitude wins, and when both are over-exposed the lower one wins. When one is
        /// under-exposed and the other over-exposed, the over-exposed reading wins. Example: low
        /// 1.20 at amplitude 1500 and high 1.25 at amplitude 2300 differ by 0.05, so the preferred
        /// low reading gives 1.20.
        /// </summary>
        double GetBestDistance (double lowGainDistance, double lowGainAmplitude,
            double highGainDistance, double highGainAmplitude) {
            // calculate if the distances are in agrement
            double deltaDistance = Math.Abs (lowGainDistance - highGainDistance);
            double deltaAmplitude = Math.Abs (lowGainAmplitude - highGainAmplitude);

            double bestDistance = 0;
            // Example: 1.002 and 1.005 differ by 0.003, so the result is their mean, 1.0035.
            if (deltaDistance < 0.005) {
                bestDistance = (lowGainDistance + highGainDistance) * 0.5;
            } else if (IsAmplitudePreferred (lowGainAmplitude) && IsAmplitudePreferred (highGainAmplitude)) {
                if (lowGainAmplitude >= highGainAmplitude) {
                    bestDistance = lowGainDistance;
                } else {
                    bestDistance = highGainDistance;
                }
            } else if (IsAmplitudePreferred (lowGainAmplitude) && !IsAmplitudePreferred (highGainAmplitude)) {
                bestDistance = lowGainDistance;
            } else if (!IsAmplitudePreferred (lowGainAmplitude) && IsAmplitudePreferred (highGainAmplitude)) {
                bestDistance = highGainDistance;
            } else if (IsAmplitudeUsable (lowGainAmplitude) && IsAmplitudeUsable (highGainAmplitude)) {
                if (lowGainAmplitude >= highGainAmplitude) {
                    bestDistance = lowGainDistance;
                } else {
                    bestDistance = highGainDistance;
                }
            } else if (IsAmplitudeUsable (lowGainAmplitude) && !IsAmplitudeUsable (highGainAmplitude)) {
                bestDistance = lowGainDistance;
            } else if (!IsAmplitudeUsable (lowGainAmplitude) && IsAmplitudeUsable (highGainAmplitude)) {
                bestDistance = highGainDistance;
            } else if (IsAmplitudeUnderExposed (lowGainAmplitude) && IsAmplitudeUnderExposed (highGainAmplitude)) {
                if (highGainAmplitude > lowGainAmplitude) {
                    bestDistance = highGainDistance;
                } else {
                    bestDistance = lowGainDistance;
                }
            } else if (IsAmplitudeOverExposed (lowGainAmplitude) && IsAmplitudeOverExposed (highGainAmplitude)) {
                if (lowGainAmplitude < highGainAmplitude) {
                    bestDistance = lowGainDistance;
                } else {
                    bestDistance = highGainDistance;
                }
            } else if (IsAmplitudeUnderExposed (lowGainAmplitude) && IsAmplitudeOverExposed (highGainAmplitude)) {
                bestDistance = highGainDistance;
            } else if (IsAmplitudeOverExposed (lowGainAmplitude) && IsAmplitudeUnderExposed (highGainAmplitude)) {
                bestDistance = lowGainDistance;
            } else {
                // This is the fallback when no rule matched. The float literal widens to the
                // double 0.
                bestDistance = 0.0f;
            }

            return bestDistance;
        }

        /// <summary>
        /// Exposure 0 seeds the candidate if its amplitude is in range. The loop then tracks the
        /// spread of the distances and replaces the candidate only on a strictly smaller gap to
        /// IDEAL, so ties keep the earlier exposure. Example: amplitudes 30, 900 and 2600 with
        /// distances 1.10, 1.30 and 1.50. The 2600 reading is out of range, 900 beats 30 (a gap of
        /// 300 against 1170), and the spread of 0.40 is too wide, so the result is 1.30 at
        /// amplitude 900.
        /// </summary>
        void GetBestDistance (UInt16[] amplitudes, double[] distances, int exposures, ref UInt16 resultAmplitude, ref double resultDistance) {
            int bestAmplitude = -1;
            UInt16 bestValue = 0;
            double goodness = 0;
            double bestGoodness = 0;

            double amplitudeMinimum = 0;
            double amplitudeMaximum = 0;
            resultAmplitude = 0;
            resultDistance = 0;

            if ((amplitudes[0] >= AMPLITUDE_THRESHOLD_FLOOR) &&
                (amplitudes[0] <= AMPLITUDE_THRESHOLD_CEILING)) {
                bestAmplitude = 0;
                bestValue = amplitudes[0];
                bestGoodness = Math.Abs (bestValue - AMPLITUDE_IDEAL_VALUE);
            }

            // Despite their names, these two track the minimum and maximum of the distances, not
            // the amplitudes.
            amplitudeMinimum = distances[0];
            amplitudeMaximum = distances[0];

            for (int index = 1; index < exposures; index++) {
                amplitudeMinimum = Math.Min (distances[index], amplitudeMinimum);
                amplitudeMaximum = Math.Max (distances[index], amplitudeMaximum);

                if ((amplitudes[index] >= AMPLITUDE_THRESHOLD_FLOOR) &&
                    (amplitudes[index] <= AMPLITUDE_THRESHOLD_CEILING)) {
                    goodness = Math.Abs (amplitudes[index] - AMPLITUDE_IDEAL_VALUE);
                    if (bestAmplitude >= 0) {
                        if (goodness < bestGoodness) {
                            bestValue = amplitudes[index];
                            bestAmplitude = index;
                            bestGoodness = goodness;
                        }
                    } else {
                        bestValue = amplitudes[index];
                        bestAmplitude = index;
                        bestGoodness = goodness;
                    }
                }
            }

            // The agreement check comes before the amplitude ranking. When every distance lies
            // within 0.004, the midpoint is returned with exposure 0's amplitude, even if no
            // amplitude was in range.
            if (Math.Abs (amplitudeMaximum - amplitudeMinimum) < 0.004) {
                resultDistance = (amplitudeMinimum + amplitudeMaximum) * 0.5;
                resultAmplitude = amplitudes[0];
                return;
            }

            if (bestAmplitude >= 0) {
                resultDistance = distances[bestAmplitude];
                resultAmplitude = amplitudes[bestAmplitude];
                return;
            }

            // This is reached when no exposure's amplitude was in range and the distances
            // disagree.
            resultDistance = 0;
            resultAmplitude = 0;
        }

        public int Width { get { return _Width; } }
        public int Height { get { return _Height; } }

        /// <summary>
        /// Both array properties return the internal arrays themselves, so a caller's writes change
        /// this object's results.
        /// </summary>
        public UInt16[] Amplitudes {
            get { return _Amplitudes; }
        }

        public double[] Distances {
            get { return _Distances; }
        }

        /// <summary>
        /// This creates or overwrites "Data.bin" relative to the current directory. It writes
        /// Width*Height UInt16 amplitudes followed by Width*Height doubles, which is 10 bytes per
        /// pixel.
        /// </summary>
        public void SaveToFile () {
            FileStream fileStream = new FileStream ("Data.bin", FileMode.Create);
            BinaryWriter binaryWriter = new BinaryWriter (fileStream);

            for (int index = 0; index < (_Width * _Height); index++) {
                binaryWriter.Write (_Amplitudes[index]);
            }
            for (int index = 0; index < (_Width * _Height); index++) {
                binaryWriter.Write (_Distances[index]);
            }

            binaryWriter.Close ();
            fileStream.Close ();
        }

        /// <summary>
        /// This expects the layout written by SaveToFile, with the same Width and Height. A shorter
        /// file makes BinaryReader throw EndOfStreamException partway through filling the arrays.
        /// </summary>
        public void LoadFromFile () {
            FileStream fileStream = new FileStream ("Data.bin", FileMode.Open, FileAccess.Read);
            BinaryReader binaryReader = new BinaryReader (fileStream);

            for (int index = 0; index < (_Width * _Height); index++) {
                _Amplitudes[index] = binaryReader.ReadUInt16 ();
            }
            for (int index = 0; index < (_Width * _Height); index++) {
                _Distances[index] = binaryReader.ReadDouble ();
            }

            binaryReader.Close ();
            fileStream.Close ();
        }
    }
}
