/*
 * Checks the dpkg-query and systemctl parsers on fixed command output: which packages count as
 * installed and in what order, how a unit listing is joined with its show blocks, and that an
 * unreadable listing gives nothing.
 */
using Monitor.Agent.Services.Linux;

namespace Monitor.Agent.Tests;

/// <summary>
/// The parsers behind the software and service reports: dpkg-query and systemctl.
/// </summary>
public class InventoryParsingTests
{
    [Fact]
    public void DpkgInstalledPackagesByNameIgnoringCase()
    {
        // Only lines whose status field is "ii" are kept: the "rc" line and the two-field line
        // drop out.
        const string output = "Xz-utils\t5.4.1-0.2\tJonathan Nieder <jrnieder@gmail.com>\tii \n"
            + "oldpkg\t1.0\tSomeone <someone@example.org>\trc \n"
            + "truncated\t2.0\n"
            + "apt\t2.6.1\tAPT Development Team\tii \n";

        var programs = DpkgQuery.Parse(output);

        // Names sort ignoring case, so "apt" comes before "Xz-utils", and the publisher loses its
        // angle-bracketed address.
        Assert.Equal(["apt", "Xz-utils"], programs.Select(program => program.Name));
        Assert.Equal("5.4.1-0.2", programs[1].Version);
        Assert.Equal("Jonathan Nieder", programs[1].Publisher);
        Assert.Equal("APT Development Team", programs[0].Publisher);
    }

    [Fact]
    public void InstalledServiceWithoutAShowBlockKeepsItsListing()
    {
        const string units = """
            [{"unit":"cron.service","load":"loaded","active":"active","sub":"running","description":"Cron"},
             {"unit":"gone.service","load":"not-found","active":"inactive","sub":"dead","description":"gone.service"}]
            """;
        // The show output has a block for cron.service only, so gone.service keeps name, state and
        // description from the listing and an empty start type.
        const string show = "Id=cron.service\nUnitFileState=enabled\nType=simple\nFragmentPath=/lib/systemd/system/cron.service\n";

        var services = SystemdUnits.ParseInstalled(units, show);

        Assert.Equal(2, services.Count);
        Assert.Equal("enabled", services[0].StartType);
        Assert.Equal("/lib/systemd/system/cron.service", services[0].UnitFilePath);
        Assert.Equal(("gone.service", "dead", "gone.service", ""), (services[1].Name, services[1].State, services[1].Description, services[1].StartType));
    }

    [Theory]
    [InlineData("Failed to connect to bus")]
    [InlineData("{\"unit\":\"cron.service\"}")]
    [InlineData("[\"cron.service\"]")]
    public void UnreadableUnitListingGivesNoStates(string listing)
    {
        Assert.Empty(SystemdUnits.ParseStates(listing));
    }
}
