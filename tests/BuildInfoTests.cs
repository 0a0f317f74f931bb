using Xunit;

public class BuildInfoTests
{
	[Fact]
	public void FullVersionComesFromTheShippedBuildInfo()
	{
		// build_info is "buildDate|baseVersion|jenkinsBuild"; the version shows base.build.date.code-version.
		Assert.Equal("1.7.26121310." + AppVersion.CURRENT_VERSION, AppVersion.fullVersion);
	}
}
