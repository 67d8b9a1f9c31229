/*
 * Checks that GravaAquivo appends each entry to the file named by formatting IntegraTornetor.TRACK
 * with today's date as dd-MM-yyyy. The file is deleted first, so only the two entries written here
 * are present, in call order.
 */
using System;
using System.IO;
using SELREVIK;
using Xunit;

public class IntegraTornetorTrackTests
{
    [Fact]
    public void GravaAquivoAppendsEachEntryToTheDaysTrackFile()
    {
        string file = String.Format(IntegraTornetor.TRACK, DateTime.Now.ToString("dd-MM-yyyy"));
        if (File.Exists(file))
            File.Delete(file);

        IntegraTornetor integra = new IntegraTornetor();
        integra.GravaAquivo("primeira entrada");
        integra.GravaAquivo("segunda entrada");

        string text = File.ReadAllText(file);
        Assert.Contains("Json: [primeira entrada]", text);
        Assert.Contains("Json: [segunda entrada]", text);
        Assert.True(text.IndexOf("primeira") < text.IndexOf("segunda"));
    }
}
