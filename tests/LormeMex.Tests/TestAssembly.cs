using System.Collections.Generic;
using System.Linq;
using Xunit;
using Xunit.Abstractions;

// The tests share the registry, the servers and the providers' process-wide caches: run them one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: TestCollectionOrderer("LormeMex.Tests.AuditorLast", "LormeMex.Tests")]

namespace LormeMex.Tests
{
	/// <summary>
	/// Under Mono, System.Web's HttpUtility (ApplicationInitializeAudit's URL encoding) swaps the
	/// configuration system of a non-default AppDomain, such as the one xunit runs in, so that
	/// appSettings read afterwards (AmazonUrl) come back empty: the Auditor tests run last.
	/// </summary>
	public class AuditorLast : ITestCollectionOrderer
	{
		public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> testCollections)
		{
			return testCollections.OrderBy(collection => collection.DisplayName.Contains(".Auditor."));
		}
	}
}
