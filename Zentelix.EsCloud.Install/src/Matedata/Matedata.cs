namespace Zentelix.EsCloud.Install.Matedata
{
    // SelectProductPanel imports this namespace; none of the first commit's types lives in it.
}
