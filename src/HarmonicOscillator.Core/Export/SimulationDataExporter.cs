/*
 * Turns one set of simulation results and its settings into three text documents: a wide
 * time-series CSV with one column group per method, a per-method summary CSV, and a JSON
 * description of the configuration. Both public entry points lead to the settings-and-results
 * overload, which validates the input once. The builders can then assume a non-empty list with no
 * null entries and no repeated method. CSV rows pass through AppendRow and AppendCsvField, and
 * every CSV number goes through FormatCsvNumber, so precision and decimal separator follow the
 * export options. Every line ends in CRLF.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using HarmonicOscillator.Core.Simulation;

namespace HarmonicOscillator.Core.Export
{
    public sealed class SimulationDataExporter
    {
        /// <summary>
        /// Shared line terminator for both CSVs and the JSON document, so line endings do not
        /// depend on the platform the code runs on.
        /// </summary>
        private const string NewLine = "\r\n";

        /// <summary>
        /// Convenience overload that reads the controller's current settings and results; only the
        /// controller itself is null-checked here, and the rest is checked by the overload it
        /// calls.
        /// </summary>
        public SimulationExportPackage CreatePackage(
            SimulationController controller,
            SimulationExportOptions options)
        {
            if (controller == null)
                throw new ArgumentNullException("controller");

            return CreatePackage(controller.Settings, controller.Results, options);
        }

        public SimulationExportPackage CreatePackage(
            SimulationSettings settings,
            IReadOnlyList<SimulationResult> results,
            SimulationExportOptions options)
        {
            if (settings == null)
                throw new ArgumentNullException("settings");

            if (options == null)
                throw new ArgumentNullException("options");

            // Must run before the builders. They read results[0] and emit one column group per
            // method, which is only well defined for a non-empty list with unique, non-null
            // entries.
            ValidateResults(results);

            string timeSeriesCsv = BuildTimeSeriesCsv(results, options);
            string summaryCsv = BuildSummaryCsv(results, options);
            string configurationJson = BuildConfigurationJson(settings, results);

            return new SimulationExportPackage(
                timeSeriesCsv,
                summaryCsv,
                configurationJson);
        }

        /// <summary>
        /// Rejects a null or empty list, null entries and any method that occurs twice. A repeated
        /// method would produce duplicate CSV column names and a duplicate entry in the JSON
        /// methods array.
        /// </summary>
        private static void ValidateResults(IReadOnlyList<SimulationResult> results)
        {
            if (results == null)
                throw new ArgumentNullException("results");

            if (results.Count == 0)
                throw new ArgumentException("At least one simulation result is required.", "results");

            var methodsSeen = new HashSet<SimulationMethod>();

            for (int methodIndex = 0; methodIndex < results.Count; methodIndex++)
            {
                SimulationResult result = results[methodIndex];

                if (result == null)
                    throw new ArgumentException("Simulation results cannot contain null entries.", "results");

                // HashSet.Add returns false when the method was already seen, which detects a
                // duplicate in a single pass.
                if (!methodsSeen.Add(result.Method))
                    throw new ArgumentException("Each simulation method may appear only once.", "results");
            }
        }

        // Use the longest method as the wide time series. Normal simulations share the sample timeline.
        // A method that stopped early has fewer rows, so shorter traces leave that method's remaining
        // fields empty instead of repeating stale values through the complete simulation horizon.
        private static string BuildTimeSeriesCsv(
            IReadOnlyList<SimulationResult> results,
            SimulationExportOptions options)
        {
            char delimiter = options.CsvDelimiter;
            var output = new StringBuilder();

            // Header
            var headers = new List<string>();
            headers.Add("Step");
            headers.Add("Time_s");

            // Five columns per method, in list order. The row loop below adds values in the same
            // order and AppendMissingSampleFields must add the same count, so these three places
            // have to change together.
            foreach (SimulationResult result in results)
            {
                string prefix = GetMethodIdentifier(result.Method);

                headers.Add(prefix + "_Position_m");
                headers.Add(prefix + "_Velocity_m_per_s");
                headers.Add(prefix + "_Energy_J");
                headers.Add(prefix + "_PositionError_m");
                headers.Add(prefix + "_EnergyError_percent");
            }

            AppendRow(output, delimiter, headers.ToArray());

            // Run length
            SimulationResult longestTrace = results[0];

            // Strict comparison keeps the earliest result on ties, so when traces have equal
            // length the first method supplies the Step and Time columns.
            for (int i = 1; i < results.Count; i++)
            {
                if (results[i].Samples.Count > longestTrace.Samples.Count)
                    longestTrace = results[i];
            }

            // Rows
            for (int sampleIndex = 0; sampleIndex < longestTrace.Samples.Count; sampleIndex++)
            {
                // Step and time come from the longest trace. Each other method's sample at the
                // same index is checked against it before its values are written.
                SimulationSample timelineSample = longestTrace.Samples[sampleIndex];
                var fields = new List<string>();

                fields.Add(timelineSample.StepIndex.ToString(CultureInfo.InvariantCulture));

                fields.Add(FormatCsvNumber(
                    timelineSample.State.Time,
                    options));

                foreach (SimulationResult result in results)
                {
                    if (sampleIndex >= result.Samples.Count)
                    {
                        // This method ended earlier. Its later values are unknown, not zero.
                        AppendMissingSampleFields(fields);
                        continue;
                    }

                    SimulationSample sample = result.Samples[sampleIndex];
                    // Throws rather than write a row whose columns mix different instants.
                    EnsureSamplesAreAligned(timelineSample, sample);

                    fields.Add(FormatCsvNumber(
                        sample.State.Position,
                        options));

                    fields.Add(FormatCsvNumber(
                        sample.State.Velocity,
                        options));

                    fields.Add(FormatCsvNumber(
                        sample.Energy,
                        options));

                    fields.Add(FormatCsvNumber(
                        sample.PositionError,
                        options));

                    fields.Add(FormatCsvNumber(
                        sample.EnergyErrorPercent,
                        options));
                }

                AppendRow(output, delimiter, fields.ToArray());
            }

            return output.ToString();
        }

        /// <summary>
        /// Adds five empty strings, matching the five columns per method in the header, so the
        /// columns of later methods stay aligned.
        /// </summary>
        private static void AppendMissingSampleFields(List<string> fields)
        {
            const int sampleFieldsPerMethod = 5;

            for (int i = 0; i < sampleFieldsPerMethod; i++)
                fields.Add(string.Empty);
        }

        /// <summary>
        /// Requires equal step indexes and times that agree within a relative tolerance of 1e-12,
        /// with the scale floored at 1 so times below one second use an absolute 1e-12. For
        /// example, times 5.0 and 5.0 + 3e-12 differ by 3e-12, under the limit of 5e-12, and pass;
        /// a difference of 6e-12 would throw.
        /// </summary>
        private static void EnsureSamplesAreAligned(
            SimulationSample timelineSample,
            SimulationSample methodSample)
        {
            double timeAbsoluteDifference = Math.Abs(timelineSample.State.Time - methodSample.State.Time);
            double referenceMagnitude = Math.Max(
                1.0,
                Math.Max(
                    Math.Abs(timelineSample.State.Time),
                    Math.Abs(methodSample.State.Time)));

            if (timelineSample.StepIndex != methodSample.StepIndex ||
                timeAbsoluteDifference > 1e-12 * referenceMagnitude)
            {
                throw new InvalidOperationException(
                    "Wide time-series export requires every method to use the same step indexes and sample times.");
            }
        }

        /// <summary>
        /// One header row, then one row per result in list order. The display name is used instead
        /// of the column identifier. StoppedAt_s holds the final time only for a run that stopped
        /// early and stays empty for completed runs.
        /// </summary>
        private static string BuildSummaryCsv(
            IReadOnlyList<SimulationResult> results,
            SimulationExportOptions options)
        {
            char delimiter = options.CsvDelimiter;
            var output = new StringBuilder();

            AppendRow(
                output,
                delimiter,
                "Method",
                "MaxPositionError_m",
                "RMSE_m",
                "MaxAbsoluteEnergyError_percent",
                "Steps",
                "Status",
                "StoppedAt_s");

            foreach (SimulationResult result in results)
            {
                AppendRow(
                    output,
                    delimiter,
                    GetMethodDisplayName(result.Method),
                    FormatCsvNumber(result.MaxPositionError, options),
                    FormatCsvNumber(result.RootMeanSquarePositionError, options),
                    FormatCsvNumber(result.MaxAbsoluteEnergyErrorPercent, options),
                    result.CompletedSteps.ToString(CultureInfo.InvariantCulture),
                    result.StoppedEarly ? "StoppedEarly" : "Completed",
                    result.StoppedEarly
                        ? FormatCsvNumber(result.FinalTime, options)
                        : string.Empty);
            }

            return output.ToString();
        }

        /// <summary>
        /// Writes the JSON by hand: top-level keys at two spaces, nested numeric properties at four
        /// via AppendJsonNumber. Only the last property of each object passes false for
        /// trailingComma, which keeps the output valid JSON, so adding a property after it means
        /// flipping that flag. Method identifiers are written without escaping, which works because
        /// GetMethodIdentifier returns only letters and digits.
        /// </summary>
        private static string BuildConfigurationJson(
            SimulationSettings settings,
            IReadOnlyList<SimulationResult> results)
        {
            // Derived rather than stored: with mass 2 and spring constant 8, sqrt(8 / 2) gives 2.
            double angularFrequency = Math.Sqrt(settings.SpringConstant / settings.Mass);

            var output = new StringBuilder();

            output.Append('{');
            output.Append(NewLine);

            output.Append("  \"schemaVersion\": 1,");
            output.Append(NewLine);
            output.Append("  \"model\": \"undamped_harmonic_oscillator\",");
            output.Append(NewLine);

            output.Append("  \"units\": {");
            output.Append(NewLine);
            output.Append("    \"position\": \"m\",");
            output.Append(NewLine);
            output.Append("    \"time\": \"s\",");
            output.Append(NewLine);
            output.Append("    \"energy\": \"J\"");
            output.Append(NewLine);
            output.Append("  },");
            output.Append(NewLine);

            output.Append("  \"system\": {");
            output.Append(NewLine);
            AppendJsonNumber(output, "mass", settings.Mass, true, 4);
            AppendJsonNumber(output, "springConstant", settings.SpringConstant, true, 4);
            AppendJsonNumber(output, "angularFrequency", angularFrequency, false, 4);
            output.Append("  },");
            output.Append(NewLine);

            output.Append("  \"initialConditions\": {");
            output.Append(NewLine);
            AppendJsonNumber(output, "position", settings.InitialPosition, true, 4);
            AppendJsonNumber(output, "velocity", settings.InitialVelocity, false, 4);
            output.Append("  },");
            output.Append(NewLine);

            output.Append("  \"simulation\": {");
            output.Append(NewLine);
            AppendJsonNumber(output, "timeStep", settings.TimeStep, true, 4);
            AppendJsonNumber(output, "totalTime", settings.TotalTime, true, 4);
            AppendJsonNumber(output, "errorThreshold", settings.ErrorThreshold, true, 4);

            // Last entry of the simulation object, so it is written without a trailing comma.
            output.Append("    \"stopWhenErrorExceedsThreshold\": ");
            output.Append(settings.StopWhenErrorExceedsThreshold ? "true" : "false");
            output.Append(NewLine);

            output.Append("  },");
            output.Append(NewLine);

            output.Append("  \"methods\": [");

            for (int i = 0; i < results.Count; i++)
            {
                if (i > 0)
                    output.Append(", ");

                output.Append('"');
                output.Append(GetMethodIdentifier(results[i].Method));
                output.Append('"');
            }

            output.Append(']');
            output.Append(NewLine);

            output.Append('}');
            output.Append(NewLine);

            return output.ToString();
        }

        /// <summary>
        /// Formats with the F format and NumericPrecision decimals under the invariant culture, so
        /// the point is '.' first. Precision 3 turns 1.23456 into "1.235", and the Comma option
        /// then yields "1,235". The F format adds no group separators here, so the replace touches
        /// only the decimal point. If the delimiter is also a comma, AppendCsvField quotes the
        /// result.
        /// </summary>
        private static string FormatCsvNumber(
            double value,
            SimulationExportOptions options)
        {
            string formatted =
                value.ToString("F" + options.NumericPrecision, CultureInfo.InvariantCulture);

            if (options.DecimalSeparator == SimulationDecimalSeparator.Comma)
                return formatted.Replace('.', ',');

            return formatted;
        }

        /// <summary>
        /// Writes the fields separated by the delimiter, with none after the last, and ends the row
        /// with CRLF; params lets the summary builder pass its columns inline.
        /// </summary>
        private static void AppendRow(
            StringBuilder output,
            char delimiter,
            params string[] fields)
        {
            for (int i = 0; i < fields.Length; i++)
            {
                if (i > 0)
                    output.Append(delimiter);

                AppendCsvField(output, fields[i], delimiter);
            }

            output.Append(NewLine);
        }

        /// <summary>
        /// Quotes a field only when it contains the delimiter, a double quote, CR or LF, and
        /// doubles each embedded quote, so the text a"b becomes "a""b". Other fields are written
        /// unchanged.
        /// </summary>
        private static void AppendCsvField(
            StringBuilder output,
            string field,
            char delimiter)
        {
            bool requiresQuoting =
                field.IndexOf(delimiter) >= 0 ||
                field.IndexOf('"') >= 0 ||
                field.IndexOf('\r') >= 0 ||
                field.IndexOf('\n') >= 0;

            if (!requiresQuoting)
            {
                output.Append(field);
                return;
            }

            output.Append('"');
            output.Append(field.Replace("\"", "\"\""));
            output.Append('"');
        }

        /// <summary>
        /// Writes one line of the form "name": value at the given indentation. The R format with
        /// the invariant culture gives a round-trippable number with '.' as decimal point,
        /// independent of the CSV precision options.
        /// </summary>
        private static void AppendJsonNumber(
            StringBuilder output,
            string propertyName,
            double value,
            bool trailingComma,
            int indentation)
        {
            output.Append(' ', indentation);
            output.Append('"');
            output.Append(propertyName);
            output.Append("\": ");

            output.Append(
                value.ToString("R", CultureInfo.InvariantCulture));

            if (trailingComma)
                output.Append(',');

            output.Append(NewLine);
        }

        /// <summary>
        /// Readable names for the summary CSV. An enum value without a case throws, so a new method
        /// needs a case here and in GetMethodIdentifier.
        /// </summary>
        private static string GetMethodDisplayName(SimulationMethod method)
        {
            switch (method)
            {
                case SimulationMethod.Exact:
                    return "Exact (Analytical Solution)";

                case SimulationMethod.ExplicitEuler:
                    return "Explicit Euler";

                case SimulationMethod.SymplecticEuler:
                    return "Symplectic Euler";

                case SimulationMethod.VelocityVerlet:
                    return "Velocity Verlet";

                case SimulationMethod.RungeKutta4:
                    return "Runge-Kutta 4 (RK4)";

                default:
                    throw new ArgumentOutOfRangeException("method");
            }
        }

        /// <summary>
        /// Compact names used as CSV column prefixes and in the JSON methods array; they contain no
        /// characters that need CSV quoting or JSON escaping.
        /// </summary>
        private static string GetMethodIdentifier(SimulationMethod method)
        {
            switch (method)
            {
                case SimulationMethod.Exact:
                    return "Exact";

                case SimulationMethod.ExplicitEuler:
                    return "ExplicitEuler";

                case SimulationMethod.SymplecticEuler:
                    return "SymplecticEuler";

                case SimulationMethod.VelocityVerlet:
                    return "VelocityVerlet";

                case SimulationMethod.RungeKutta4:
                    return "RungeKutta4";

                default:
                    throw new ArgumentOutOfRangeException("method");
            }
        }
    }
}
