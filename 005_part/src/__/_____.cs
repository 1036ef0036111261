namespace БК
{
}
