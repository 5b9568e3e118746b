/*
 * Writes each input item to its own indented JSON file. A subclass supplies ToExportableEntity,
 * which turns an input into the object that gets serialized. The constructor reads the options,
 * falling back to defaults when they are null, and then builds one serializer that camel-cases
 * names, writes enums as strings and drops null values. DoExport sends a single input straight to
 * ParseAndExport. When there is more than one input, it passes them to ExportItems, which runs
 * them in order or through Parallel.ForEach and checks for a stop before starting each item.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using GALMEZA.CommonModels.Interfaces;
using GALMEZA.CommonModels.Interfaces.Progress;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace GALMEZA.TestExecutive.Exporting
{
	public abstract class JsonExporterBase<TInput, TExportEntity> where TInput : class, INameData
	{
		/// <summary>
		/// Number of indent characters per nesting level, used together with indented formatting
		/// when each file is written.
		/// </summary>
		const int _styleIndentationLevel = 4;
		const Formatting _styleFormatting = Formatting.Indented;
		/// <summary>
		/// Built once in the constructor and then used for every item, including items that are
		/// exported concurrently.
		/// </summary>
		JsonSerializer _globalSerializer;
		ICollection<JsonConverter> _converters;
		protected readonly IProgressReporter _reporter;
		protected readonly CancellationToken _cancellationToken;

		/// <summary>
		/// Maps one input to the object that is written. If this returns null, ParseAndExport
		/// throws InvalidOperationException.
		/// </summary>
		public abstract TExportEntity ToExportableEntity(TInput inputData);

		public bool CanExportAsParallel { get; }

		public IEnumerable<ExportableItemData<TInput>> InputParams { get; protected set; }

		/// <summary>
		/// Wraps the single input in a one-item list, so DoExport takes its single-item path.
		/// </summary>
		public JsonExporterBase(ExportableItemData<TInput> input, ExportingOptions options = null) : this(new List<ExportableItemData<TInput>>() { input }, options)
		{
		}

		public JsonExporterBase(IEnumerable<ExportableItemData<TInput>> inputs, ExportingOptions options = null)
		{
			if (options == null)
			{
				options = ExportingOptions.DefaultOptions;
			}
			CanExportAsParallel = options.CanExportAsParallel;
			_reporter = options.ProgressReporter;
			_cancellationToken = options.CancellationToken;
			InputParams = inputs;
			InitializeFormattingData();
		}

		void InitializeFormattingData()
		{
			_converters = new List<JsonConverter>()
			{
				new StringEnumConverter(new DefaultNamingStrategy(), true),
			};
			_globalSerializer = new JsonSerializer()
			{
				NullValueHandling = NullValueHandling.Ignore,
				// Names that the containers fix with JsonProperty, and dictionary keys such as column
				// names, stay as they are, so the file reads back; only other names are camel-cased.
				ContractResolver = new DefaultContractResolver { NamingStrategy = new CamelCaseNamingStrategy() }
			};
			foreach (JsonConverter converter in _converters)
			{
				_globalSerializer.Converters.Add(converter);
			}
		}

		public virtual void DoExport()
		{
			// Count() walks the whole sequence, and then it is walked again. If there are no
			// inputs, First() throws InvalidOperationException.
			if (InputParams.Count() > 1)
			{
				ExportItems(InputParams);
				return;
			}
			ParseAndExport(InputParams.First());
		}

		private void ExportItems(IEnumerable<ExportableItemData<TInput>> inputParams)
		{
			if (CanExportAsParallel)
			{
				// Items run concurrently, so any exception arrives wrapped in an
				// AggregateException. Two items with the same file path can clash when their files
				// are opened. Once cancellation is requested no further item is started.
				Parallel.ForEach(inputParams, (inputParam, loopState) =>
				{
					if (new ParallelExportingStateMgr(loopState, _cancellationToken).IsStopped())
					{
						loopState.Stop();
						return;
					}
					ParseAndExport(inputParam);
				});
				return;
			}

			var stateMgr = new SyncExportingStateMgr(_cancellationToken);
			foreach (var item in inputParams)
			{
				// The check runs before each item, so files already written stay on disk when the
				// state manager reports a stop.
				if (stateMgr.IsStopped())
					return;
				ParseAndExport(item);
			}
		}

		protected void ParseAndExport(ExportableItemData<TInput> inputItem)
		{
			if (inputItem == null)
			{
				throw new ArgumentNullException(nameof(inputItem));
			}
			var (input, filepath) = inputItem;
			if (string.IsNullOrWhiteSpace(filepath))
			{
				throw new ArgumentException($"'{nameof(filepath)}' cannot be null or whitespace.", nameof(filepath));
			}
			TExportEntity exportableEntity = ToExportableEntity(input);
			if (exportableEntity == null)
			{
				throw new InvalidOperationException($"Could not parse item with type '{typeof(TInput).Name}' to a valid exportable item.");
			}

			// File.CreateText overwrites any existing file at this path.
			using (var sw = File.CreateText(filepath))
			using (var jsonWriter = new JsonTextWriter(sw)
			{
				Formatting = _styleFormatting,
				Indentation = _styleIndentationLevel
			})
			{
				// The entity first becomes a JObject through the configured serializer so that the
				// naming, enum and null rules apply, and is then written with the writer's
				// indentation.
				JObject jData = JObject.FromObject(exportableEntity, _globalSerializer);
				_globalSerializer.Serialize(jsonWriter, jData);
			}
		}

	}
}
