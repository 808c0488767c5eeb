/*
 * Holds one molecule as an identifier, its molecule text and a format name, all three set through
 * the constructor.
 */
namespace Seltezo.DataSource.LiveDesign.ThreedViewer.Data
{
    public class MolWithId
    {
        public string Id { get; set; }
        public string Mol { get; set; }
        public string Format { get; set; }

        public MolWithId(string id, string mol, string format)
        {
            this.Id = id;
            this.Mol = mol;
            this.Format = format;
        }
    }
}
