/*
 * Plain holder for a locale's numeric id and name.
 */
namespace CvEntitiesMsg {
    public class LocaleEntity {
        public int localeId;
        public string localeName;
    }
}
