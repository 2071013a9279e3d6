using System;
using System.IO;
using TOF3DLibrary;

namespace TOF3DLibrary
  {
  /// <summary>
  /// Unpacks one frame of 176x144 pixels from the data part of a received packet.
  /// </summary>
  public class SickCapture : TOFCapture
    {
    // create data structure containing specific parameters for this sensor
    public static TOFParameters TofParameters = new TOFParameters(
      "192.168.1.10",      // sensorIPAddress
      "0.0.0.0",           // hostIPAddress - usually can be accepted as any address
      2114,    // capturePortNumber
      "Sick", // cameraManufacturer
      "Visionary-T", // cameraModel
      2.7f,       // axialDistanceConstant
      0.02f,      // transversalDistanceConstant
      0,          // captureMode
      40,         // modulationFrequency
      17000,      // integrationTimeUsec
      1000,       // minimumDistanceMM
      6000,       // maximumDistanceMM
      -10000,     // minimumPointMM.X
      +10000,     // maximumPointMM.X
      -10000,     // minimumPointMM.Y
      +10000,     // maximumPointMM.Y
      1,          // minimumConfidence
      10000);     // maximumConfidence

    /// <summary>
    /// The stream holds an int32 start frame number, 8 skipped bytes, a uint16 whose value decides
    /// whether a 6-byte time block follows, three 16-bit planes in row order, then two int32s. The
    /// last int32 must equal the start frame number.
    /// </summary>
    public bool ParseFromStream(string deviceInfo, BinaryReader dataReader,
      int dataLength, int frameNumber, uint clientReceiveMsec, TOFParameters sensorParameters)
      {
      int startFrameNumber = 0;
      int endFrameNumber = 0;
      uint timeStampSec = 0;
      uint index = 0;

      // The frame is always read from the start of the stream, whatever its position was before.
      dataReader.BaseStream.Position = 0;
      startFrameNumber = dataReader.ReadInt32();
      dataReader.ReadUInt64();
      // Only a value above 1 means a timestamp and two extra bytes follow; otherwise the timestamp
      // stays 0.
      if (dataReader.ReadUInt16() > 1)
        {
        timeStampSec = dataReader.ReadUInt32();
        dataReader.ReadByte();
        dataReader.ReadByte();
        }

      // store the parameters for this capture
      sensorParameters.ImageWidth = 176;
      sensorParameters.ImageHeight = 144;
      sensorParameters.ClientReceiveMsec = clientReceiveMsec;

      // calling Initialize also causes the Parameters property to be linked to the _CapturedSensorParameters object
      Initialize(sensorParameters, Convert.ToInt32(timeStampSec));

      // assign the data indexes of the data packages contained in the stream
      _DataPackageIndexes[0] = 101;  // 16 bit filtered distances
      _DataPackageIndexes[1] = 102;  // 16 bit filtered amplitudes
      _DataPackageIndexes[2] = 110;  // 16 bit raw confidences
      _DataPackageIndexes[3] = 111;  // 16 bit confidence invalid due to flooded pixels
      _DataPackageIndexes[4] = 112;  // 16 bit confidence invalid due to saturated pixels

      // store the filtered distances
      index = 0;
      for (int i = 0; i < ImageHeight; i++)
        {
        for (int j = 0; j < ImageWidth; j++)
          {
          // read the value
          UInt16 value = dataReader.ReadUInt16();
          
          // set any pixel with invalid distance to zero distance
          if (value > UInt16.MaxValue / 2)
            {
            value = 0;
            }
          _FilteredDistancesMM[index] = Convert.ToInt16(value);
          index++;
          }
        }

      // store the filtered amplitudes
      index = 0;
      for (int i = 0; i < ImageHeight; i++)
        {
        for (int j = 0; j < ImageWidth; j++)
          {
          _FilteredAmplitudes[index] = dataReader.ReadInt16();
          index++;
          }
        }

      // store the raw confidences
      index = 0;
      for (int i = 0; i < ImageHeight; i++)
        {
        for (int j = 0; j < ImageWidth; j++)
          {
          _RawConfidences[index] = dataReader.ReadUInt16();
          index++;
          }
        }

      // see if we have a valid stop frame index to verify that the entire buffer has been read
      dataReader.ReadInt32();
      endFrameNumber = dataReader.ReadInt32();
      // A frame number that does not match shows the planes and trailer were not read as one
      // consistent frame.
      if (startFrameNumber != endFrameNumber)
        {
        return false;
        }
      return true;
      }
    }
  }
