using System;

namespace GALMEZA.TestExecutive.Reporting
{
    /// <summary>
    /// Report.
    /// </summary>
    public class TestExecReport
    {
        /// <summary>
        /// Gets the text.
        /// </summary>
        public string Text { get; }

        /// <summary>
        /// Gets a value indicating whether this instance is empty.
        /// </summary>
        public bool IsEmpty => string.IsNullOrEmpty(Text);

        /// <summary>
        /// Initializes a new instance of the <see cref="TestExecReport" /> class.
        /// </summary>
        /// <param name="content">The report content.</param>
        private TestExecReport(string content)
        {
            // Only the factory methods reach this, so Text is either empty or non-whitespace.
            Text = content;
        }

        /// <summary>
        /// Creates the empty report.
        /// </summary>
        /// <returns>Empty report.</returns>
        public static TestExecReport CreateEmptyReport()
        {
            // An empty report has Text equal to string.Empty, never null, so IsEmpty is true and
            // ToString returns "".
            return new TestExecReport(string.Empty);
        }

        /// <summary>
        /// Creates the report.
        /// </summary>
        /// <param name="content">The content.</param>
        /// <returns>Report</returns>
        /// <exception cref="System.ArgumentException">content</exception>
        public static TestExecReport CreateReport(string content)
        {
            // Whitespace-only content is rejected here, which keeps it apart from the empty
            // report. A report built this way always has IsEmpty false.
            if (string.IsNullOrWhiteSpace(content))
            {
                throw new ArgumentException("'content' cannot be null or whitespace.", nameof(content));
            }

            return new TestExecReport(content);
        }

        /// <summary>
        /// Converts to string.
        /// </summary>
        /// <returns>
        /// The contents
        /// </returns>
        public override string ToString()
        {
            return Text;
        }
    }
}
