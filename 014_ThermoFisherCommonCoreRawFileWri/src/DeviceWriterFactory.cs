namespace ThermoFisher.CommonCore.RawFileWriter
{
    using System;
    using System.IO;

    using ThermoFisher.CommonCore.Data;
    using ThermoFisher.CommonCore.Data.Business;
    using ThermoFisher.CommonCore.Data.Interfaces;

    /// <summary>
    /// The device writer factory.
    /// </summary>
    public static class DeviceWriterFactory
    {
        /// <summary>
        /// The UV factory.
        /// </summary>
        private static readonly ObjectFactory<IUvDeviceWriter> UvWriterFactory = CreateUvDeviceFactory();

        /// <summary>
        /// The analog factory.
        /// </summary>
        private static readonly ObjectFactory<IAnalogDeviceWriter> AnalogWriterFactory = CreateAnalogDeviceFactory();

        /// <summary>
        /// The other factory.
        /// </summary>
        private static readonly ObjectFactory<IOtherDeviceWriter> OtherWriterFactory = CreateOtherDeviceFactory();

        /// <summary>
        /// The PDA factory.
        /// </summary>
        private static readonly ObjectFactory<IPdaDeviceWriter> PdaWriterFactory = CreatePdaDeviceFactory();

        /// <summary>
        /// The mass spec factory.
        /// </summary>
        private static readonly ObjectFactory<IMassSpecDeviceWriter> MassSpecWriterFactory = CreateMassSpecDeviceFactory();

        /// <summary>
        /// Creates the UV writer.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <returns>The <see cref="IUvDeviceWriter"/>.</returns>
        public static IUvDeviceWriter CreateUvWriter(string fileName)
        {
            // The existence check runs before the factory call, so a missing file is reported here
            // and the external library is never invoked for it. The file can still be removed
            // between this check and the call that opens it.
            CheckFileExists(fileName);
            // The array holds the file name and then the Device value, matching the string, Device
            // signature given in CreateUvDeviceFactory.
            return UvWriterFactory.SpecifiedMethod(new object[] { fileName, Device.UV });
        }

        /// <summary>
        /// Creates the analog writer.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <returns>The <see cref="IAnalogDeviceWriter"/>.</returns>
        public static IAnalogDeviceWriter CreateAnalogWriter(string fileName)
        {
            CheckFileExists(fileName);
            return AnalogWriterFactory.SpecifiedMethod(new object[] { fileName, Device.Analog });
        }

        /// <summary>
        /// Creates the analog writer for exporting MS Analog data
        /// </summary>
        /// <param name="fileName">
        /// Name of the MS File with which the Wide Band Sensors are tied
        /// </param>
        /// <returns>
        /// A DeviceWriterAdapter
        /// </returns>
        public static IAnalogDeviceWriter CreateMsAnalogWriter(string fileName)
        {
            // For MSAnalog the file name refers to the mass spec file that the analog data is
            // attached to.
            CheckFileExists(fileName);

            // Open an MS Analog deviceWriter for the passed MS file
            return AnalogWriterFactory.SpecifiedMethod(new object[] { fileName, Device.MSAnalog });
        }

        /// <summary>
        /// Creates the other writer.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <returns>The <see cref="IOtherDeviceWriter"/>.</returns>
        public static IOtherDeviceWriter CreateOtherWriter(string fileName)
        {
            CheckFileExists(fileName);
            return OtherWriterFactory.SpecifiedMethod(new object[] { fileName });
        }

        /// <summary>
        /// Creates the PDA writer.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <returns>The <see cref="IPdaDeviceWriter"/>.</returns>
        public static IPdaDeviceWriter CreatePdaWriter(string fileName)
        {
            CheckFileExists(fileName);
            return PdaWriterFactory.SpecifiedMethod(new object[] { fileName });
        }

        /// <summary>
        /// Creates the mass spec writer.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <returns>The <see cref="IMassSpecDeviceWriter"/>.</returns>
        public static IMassSpecDeviceWriter CreateMassSpecWriter(string fileName)
        {
            CheckFileExists(fileName);

            // With no highest type given, LowResolutionSpectrum is used, the same value the
            // two-argument overload falls back to for negative types.
            return MassSpecWriterFactory.SpecifiedMethod(new object[] { fileName, SpectrumPacketType.LowResolutionSpectrum });
        }

        /// <summary>
        /// Creates the mass spec writer.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="highestTypeUsed">The highest packet type the user will ask it to write.</param>
        /// <returns>The <see cref="IMassSpecDeviceWriter"/>.</returns>
        public static IMassSpecDeviceWriter CreateMassSpecWriter(string fileName, SpectrumPacketType highestTypeUsed)
        {
            CheckFileExists(fileName);

            // Anything less than zero in the SpectrumPacketType refers to older mass spec formats that really don't need the highest type used.
            // However its extremely important to tell the writer this before it starts writing, as it cannot alter the size of the
            // preamble mid-way through.
            if ((int)highestTypeUsed < 0)
            {
                return MassSpecWriterFactory.SpecifiedMethod(new object[] { fileName, SpectrumPacketType.LowResolutionSpectrum });
            }

            return MassSpecWriterFactory.SpecifiedMethod(new object[] { fileName, highestTypeUsed });
        }

        /// <summary>
        /// Creates the UV device factory.
        /// </summary>
        /// <returns>The <see cref="ObjectFactory{IUvDeviceWriter}"/>.</returns>
        private static ObjectFactory<IUvDeviceWriter> CreateUvDeviceFactory()
        {
            // The static fields are initialized when the class is first used, so this and the
            // other four factories are built before any Create method runs. An exception thrown
            // while building any of them surfaces as a TypeInitializationException and leaves
            // every method of this class unusable.
            return new ObjectFactory<IUvDeviceWriter>(
                "ThermoFisher.CommonCore.RawFileReader.Writers.DeviceWriterAdapter",
                "ThermoFisher.CommonCore.RawFileReader.dll",
                "CreateUvDeviceWriter",
                new[] { typeof(string), typeof(Device) },
                true);
        }

        /// <summary>
        /// Creates the analog device factory.
        /// </summary>
        /// <returns>The <see cref="ObjectFactory{IAnalogDeviceWriter}"/>.</returns>
        private static ObjectFactory<IAnalogDeviceWriter> CreateAnalogDeviceFactory()
        {
            // One factory serves both CreateAnalogWriter and CreateMsAnalogWriter. Only the Device
            // argument, Analog or MSAnalog, tells the loaded method which kind of analog writer to
            // open.
            return new ObjectFactory<IAnalogDeviceWriter>(
                "ThermoFisher.CommonCore.RawFileReader.Writers.DeviceWriterAdapter",
                "ThermoFisher.CommonCore.RawFileReader.dll",
                "CreateAnalogDeviceWriter",
                new[] { typeof(string), typeof(Device) },
                true);
        }

        /// <summary>
        /// Creates the other device factory.
        /// </summary>
        /// <returns>The <see cref="ObjectFactory{IOtherDeviceWriter}"/>.</returns>
        private static ObjectFactory<IOtherDeviceWriter> CreateOtherDeviceFactory()
        {
            // This method takes only the file name, so CreateOtherWriter passes a single argument.
            // The argument array must match this signature in count, order and type.
            return new ObjectFactory<IOtherDeviceWriter>(
                "ThermoFisher.CommonCore.RawFileReader.Writers.DeviceWriterAdapter",
                "ThermoFisher.CommonCore.RawFileReader.dll",
                "CreateOtherDeviceWriter",
                new[] { typeof(string) },
                true);
        }

        /// <summary>
        /// Creates the PDA device factory.
        /// </summary>
        /// <returns>The <see cref="ObjectFactory{IPdaDeviceWriter}"/>.</returns>
        private static ObjectFactory<IPdaDeviceWriter> CreatePdaDeviceFactory()
        {
            // As with the other device, only the file name is passed. CreatePdaWriter must keep
            // its one-element argument array in step with this signature.
            return new ObjectFactory<IPdaDeviceWriter>(
                "ThermoFisher.CommonCore.RawFileReader.Writers.DeviceWriterAdapter",
                "ThermoFisher.CommonCore.RawFileReader.dll",
                "CreatePdaDeviceWriter",
                new[] { typeof(string) },
                true);
        }

        /// <summary>
        /// Creates the mass spec device factory.
        /// </summary>
        /// <returns>The <see cref="ObjectFactory{IMassSpecDeviceWriter}"/>.</returns>
        private static ObjectFactory<IMassSpecDeviceWriter> CreateMassSpecDeviceFactory()
        {
            // The second parameter is a SpectrumPacketType, so the CreateMassSpecWriter overloads
            // must always pass a packet type value here and never a Device.
            return new ObjectFactory<IMassSpecDeviceWriter>(
                "ThermoFisher.CommonCore.RawFileReader.Writers.DeviceWriterAdapter",
                "ThermoFisher.CommonCore.RawFileReader.dll",
                "CreateMassSpecDeviceWriter",
                new[] { typeof(string), typeof(SpectrumPacketType) },
                true);
        }

        /// <summary>
        /// Check "RawFileWriter" if the file exists or not
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <exception cref="ArgumentException">
        /// Invalid file name
        /// </exception>
        private static void CheckFileExists(string fileName)
        {
            // Check to see if the file is there
            if (!File.Exists(fileName))
            {
                // File.Exists also returns false for null, empty or invalid paths and for paths
                // the caller cannot access, so all of these end here as an ArgumentException
                // rather than as an error from the loaded writer.
                throw new ArgumentException("Device writer can't attach the raw file that doesn't exist.");
            }
        }
    }
}
