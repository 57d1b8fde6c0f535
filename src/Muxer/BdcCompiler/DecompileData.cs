namespace Muxer.BdcCompiler
{
    class DecompileData 
    {
        public DecompileOptions Options
        {
            get
            {
                return m_Optiond;
            }
            set
            {
                m_Optiond = value;
            }
        }
        
        private DecompileOptions m_Optiond = new DecompileOptions();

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
