namespace Muxer.BdcCompiler
{
    class DecompileData 
    {
        public DecompileOptions Options
        {
            get
            {
                return m_Options;
            }
            set
            {
                m_Options = value;
            }
        }
        
        private DecompileOptions m_Options = new DecompileOptions();

        public NCLabels Labels
        {
            get
            {
                return m_Labels;
            }
            set
            {
                m_Labels = value;
            }
        }
        
        private NCLabels m_Labels = new NCLabels();
    }
}
